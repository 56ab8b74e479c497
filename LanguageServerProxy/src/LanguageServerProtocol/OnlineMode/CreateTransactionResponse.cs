/*
 * Struct holding a new batch id, which reads, writes and the commit then refer to.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal struct CreateTransactionResponse
{
	[JsonInclude, JsonPropertyName("batch")]
	internal int TransactionId{get;init;}
}
