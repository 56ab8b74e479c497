/*
 * Commits a batch of grouped writes within a session. Overflow chooses between tearing and
 * aborting.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

[JsonConverter(typeof(JsonStringEnumConverter))]
internal enum Overflow
{
	[JsonStringEnumMemberName("tear")]
	Tear,
	[JsonStringEnumMemberName("abort")]
	Abort
}
internal sealed class CommitTransactionParameters: SessionParameters
{
	/// <summary>
	/// TransactionId is sent under the name batch; it is the id that CreateTransactionResponse
	/// returned.
	/// </summary>
	[JsonInclude, JsonPropertyName("batch")]
	internal int TransactionId{get;}
	[JsonInclude, JsonPropertyName("overflow")]
	internal Overflow Overflow { get; }
	/// <summary>
	/// A null overflow becomes Abort. For example, new CommitTransactionParameters(1, 7) commits
	/// batch 7 with Overflow.Abort, and only passing Overflow.Tear changes that.
	/// </summary>
	internal CommitTransactionParameters(int sessionId, int transactionId, Overflow? overflow = default): base(sessionId)
	{
		
		this.TransactionId = transactionId;
		Overflow = overflow ?? Overflow.Abort;
	}
}
