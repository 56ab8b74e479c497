/*
 * Sets where a debugged program may suspend by wrapping SuspendOptions. In the JSON it is nested
 * as suspend.suspendAt, holding the three place flags.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class ConfigureExecutionCtlParameters
{
	[JsonInclude, JsonPropertyName("suspend")]
	internal SuspendOptions SuspendOptions{get;}

	internal ConfigureExecutionCtlParameters(SuspendOptions suspendOptions)
	{
		this.SuspendOptions = suspendOptions;
	}
}
