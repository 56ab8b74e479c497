/*
 * Places one breakpoint within a session. The required spec comes from an initializer, and the
 * reply returns the breakpoint's id.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal class SetBreakpointParameters: SessionParameters
{
	[JsonInclude, JsonPropertyName("spec")]
	internal required BreakpointSpecification Specification{get;init;}
	internal SetBreakpointParameters(int sessionId): base(sessionId)
	{
		
	}
}
