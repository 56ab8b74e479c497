/*
 * Describes the breakpoint to set: a document, a line and a type string. Line is unsigned, so it
 * cannot be negative. The document goes under text_document, not textDocument.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal class BreakpointSpecification
{
	[JsonInclude, JsonPropertyName("text_document")]
	internal required TextDocumentIdentifier TextDocument {get;init;}

	[JsonInclude, JsonPropertyName("line")]
	internal required uint Line {get;init;}

	[JsonInclude, JsonPropertyName("type")]
	internal required string Type {get;init;}
}
