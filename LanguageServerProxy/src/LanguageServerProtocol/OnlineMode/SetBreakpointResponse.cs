/*
 * Returns the id that ClearBreakpointParameters later needs to remove this breakpoint.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal class SetBreakpointResponse
{
	[JsonInclude, JsonPropertyName("breakpointId")]
	internal required int BreakpointId {get;init;}
}
