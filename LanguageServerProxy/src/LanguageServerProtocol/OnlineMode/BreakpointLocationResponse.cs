/*
 * Reply to a breakpoint location request, listing every place the server allows in the requested
 * document.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal class BreakpointLocationResponse
{
	[JsonInclude, JsonPropertyName("locations")]
	internal required ImmutableArray<BreakpointLocation> Locations{get;init;}
}
