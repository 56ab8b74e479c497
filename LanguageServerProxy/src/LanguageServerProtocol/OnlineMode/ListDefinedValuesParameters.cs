/*
 * Requests the values defined in a range of a document within a session, optionally for one chosen
 * frame.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

/*
Navigate to an arbitrary project document and value item region scope by a given document range.

If frameId is given explicitly, request project document scope to an arbitrary frame (not only topmost one).
*/
internal sealed class  ListDefinedValuesParameters : SessionParameters
{
	[JsonInclude, JsonPropertyName("textDocument")]
	internal TextDocumentIdentifier TextDocumentIdentifier{get;}
	[JsonInclude, JsonPropertyName("range")]
	internal Range Range{get;}

	[JsonInclude, JsonPropertyName("frameId")]
	internal int? FrameId{get;}

	/// <summary>
	/// All arguments are stored as given. A null frameId leaves the frame unspecified, while a
	/// value points the request at that frame instead of the topmost one.
	/// </summary>
	internal ListDefinedValuesParameters(int sessionId, TextDocumentIdentifier textDocumentIdentifier, Range range, int? frameId) : base(sessionId)
	{
		TextDocumentIdentifier = textDocumentIdentifier;
		Range = range;
		FrameId = frameId;
	}

}
