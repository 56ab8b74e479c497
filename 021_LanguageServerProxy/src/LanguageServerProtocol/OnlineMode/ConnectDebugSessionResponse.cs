/*
 * Carries the session id that every request based on SessionParameters must send afterwards.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class ConnectDebugSessionResponse
{
	[JsonInclude, JsonPropertyName("sessionId")]
	internal int SessionId{get;init;}
}
