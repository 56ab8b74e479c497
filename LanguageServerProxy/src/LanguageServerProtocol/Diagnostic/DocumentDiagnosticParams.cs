/*
 * Asks for one document's diagnostics. The class is public, but its constructor and property are
 * internal, so only this assembly can build it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Immutable;

namespace LanguageServerProxy.LanguageServerProtocol.Diagnostic;

public class DocumentDiagnosticParams
{
	[JsonInclude, JsonPropertyName("textDocument")]
	internal TextDocumentIdentifier TextDocument {get;}

	internal DocumentDiagnosticParams(TextDocumentIdentifier textDocument)
	{
		TextDocument = textDocument;
	}
}
