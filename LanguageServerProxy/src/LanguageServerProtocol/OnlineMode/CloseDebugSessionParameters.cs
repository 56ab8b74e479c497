/*
 * Ends a debug session. This class stands alone instead of extending SessionParameters, and it
 * holds the id as a long.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class CloseDebugSessionParameters
{
	[JsonInclude, JsonPropertyName("sessionId")]
	internal long SessionId{get;}
	internal CloseDebugSessionParameters(long sessionId)
	{
		this.SessionId = sessionId;
	}
}
