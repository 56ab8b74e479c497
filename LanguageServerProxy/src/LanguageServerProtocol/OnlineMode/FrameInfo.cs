/*
 * Locates one stack frame: its id, which frameId fields in other requests take, plus the document
 * and range where it stopped.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal class FrameInfo
{
	[JsonInclude, JsonPropertyName("frameId")]
	internal int FrameId {get;init;}

	[JsonInclude, JsonPropertyName("textDocument")]
	internal TextDocumentIdentifier Document {get;init;}

	[JsonInclude, JsonPropertyName("range")]
	internal Range Range {get;init;}
}
