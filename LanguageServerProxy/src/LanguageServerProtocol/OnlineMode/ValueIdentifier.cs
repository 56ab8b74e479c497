/*
 * Names a value by document and range, with Project held as object. Only the document is required,
 * so Range keeps its default when it is not set.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class  ValueIdentifier
{
	[JsonInclude, JsonPropertyName("textDocument")]
	internal required TextDocumentIdentifier TextDocumentIdentifier {get;init;}

	[JsonInclude, JsonPropertyName("range")]
	internal Range Range {get;init;}

	[JsonInclude, JsonPropertyName("project")]
	internal object? Project {get;init;}
}
