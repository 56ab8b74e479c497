/*
 * Commit reply. Teared is null when the server omits it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class CommitTransactionResponse
{
	[JsonInclude, JsonPropertyName("teared")]
	internal bool? Teared{get;init;}
}
