/*
 * Removes one breakpoint from a session, using the id that SetBreakpointResponse returned. The id
 * is required and is set through an initializer.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class ClearBreakpointParameters : SessionParameters
{
	[JsonInclude, JsonPropertyName("breakpointId")]
	internal required int BreakpointId {get;init;}
	internal ClearBreakpointParameters(int sessionId): base(sessionId)
	{
		
	}
}
