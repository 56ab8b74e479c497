/*
 * Builds one write request against a value within a session.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;
/*
Parameters:

ident: Value identifier.

value: New new value.

fix: true to force variable fixed (optional).

immediate: Send back new state of changed variable as if given values written immediately (optional, default = true).

clear: Don't write a new value, but just remove possible hex mode / fixed tag / variable readonly state (optional).

validate: Set false to not check new value constraint to be non-readonly.

frameId: For local variables request (optional).

batchId: Transaction id for simultaneous writes rollback on error.
*/
internal sealed class WriteValueParameters: SessionParameters
{
	[JsonInclude, JsonPropertyName("ident")]
	internal ValueIdentifier ValueIdentifier{get;}
	/// <summary>
	/// Exposed as IsForced but sent under the name fix.
	/// </summary>
	[JsonInclude, JsonPropertyName("fix")]
	internal bool? IsForced{get;}
	
	[JsonInclude, JsonPropertyName("immediate")]
	internal bool? IsWriteImmediately{get;}
	[JsonInclude, JsonPropertyName("clear")]
	internal bool? Clear{get;}

	[JsonInclude, JsonPropertyName("value")]
	internal string? Value{get;}

	[JsonInclude, JsonPropertyName("frameId")]
	internal int? FrameId{get;}

	[JsonInclude, JsonPropertyName("validate")]
	internal bool? Validate{get;}

	[JsonInclude, JsonPropertyName("batchId")]
	internal int? TransactionId{get;}

	/// <summary>
	/// Every optional argument is stored exactly as given, null included, so any default such as
	/// immediate is decided by the server. Only transactionId may be left out by callers.
	/// </summary>
	internal WriteValueParameters(int sessionId, ValueIdentifier valueIdentifier, string? value, bool? isForced, bool? isWriteImmediately, bool? clear, bool? validate, int? frameId, int? transactionId = default): base(sessionId)
	{
		this.ValueIdentifier = valueIdentifier;
		Value = value;
		IsForced = isForced;
		IsWriteImmediately = isWriteImmediately;
		Clear = clear;
		Validate = validate;
		// To write 5 inside batch 3, pass "5" as the value with transactionId 3, then send
		// CommitTransactionParameters with transactionId 3.
		TransactionId = transactionId;
		FrameId = frameId;
	}
}
