/*
 * Wraps BreakpointPlaces under suspendAt so that ConfigureExecutionCtlParameters sends the place
 * flags as one nested object.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class SuspendOptions
{
	[JsonInclude, JsonPropertyName("suspendAt")]
	internal BreakpointPlaces BreakpointPlaces {get;}

	internal SuspendOptions(BreakpointPlaces breakpointPlaces)
	{
		this.BreakpointPlaces = breakpointPlaces;
	}
}
