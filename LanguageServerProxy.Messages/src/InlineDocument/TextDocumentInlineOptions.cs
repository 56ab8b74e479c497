/*
 * Tells the language server what an inline document holds: the value type, an optional name and
 * its kind.
 */
namespace LanguageServerProxy.Messages.InlineDocument;

public sealed class TextDocumentInlineOptions
{
    public string Type { get; init; }

    public string? Name { get; init; }

    public TextDocumentInlineKind? Kind { get; init; }
}
