/*
 * Opens the text of an inline code field on the language server, with the options that tell the
 * server what the field holds.
 */
using LanguageServerProxy.Messages.InlineDocument;

namespace LanguageServerProxy.Messages.Commands;

public sealed class OpenInlineDocumentCommand : Command
{
    public DocumentIdentifier Identifier { get; init; }

    public string Content { get; init; }

    public string LanguageId { get; init; }

    public TextDocumentInlineOptions? InlineDocumentOptions { get; init; }
}
