/*
 * Base for per-session requests. It fixes the session id at construction and writes it as
 * sessionId.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal class SessionParameters
{
	[JsonInclude, JsonPropertyName("sessionId")]
	internal int SessionId{get;}
	internal SessionParameters(int sessionId)
	{
		SessionId = sessionId;
	}
}
