/*
 * Names a document by its URI alone and is the base that VersionedTextDocumentIdentifier extends.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol;

internal class TextDocumentIdentifier
{
	[JsonInclude, JsonPropertyName("uri")]
	internal required string Uri {get;init;}
}
