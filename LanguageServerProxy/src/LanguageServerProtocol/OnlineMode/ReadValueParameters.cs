/*
 * Reads one value, named by a ValueIdentifier, within a session. An optional frameId picks the
 * frame, and an optional batchId ties the read to a batch from CreateTransactionResponse.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class  ReadValueParameters : SessionParameters
{
	[JsonInclude, JsonPropertyName("ident")]
	internal ValueIdentifier ValueIdentifier{get;}

	[JsonInclude, JsonPropertyName("frameId")]
	internal int? FrameId{get;}

	[JsonInclude, JsonPropertyName("batchId")]
	internal int? TransactionId{get;}

	internal ReadValueParameters(int sessionId, ValueIdentifier valueIdentifier, int? frameId, int? transactionId) : base(sessionId)
	{
		ValueIdentifier = valueIdentifier;
		FrameId = frameId;
		TransactionId = transactionId;
	}
}
