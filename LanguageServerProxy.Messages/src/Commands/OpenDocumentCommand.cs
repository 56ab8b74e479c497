/*
 * Opens a document on the language server with its text and language.
 */
namespace LanguageServerProxy.Messages.Commands;

public sealed class OpenDocumentCommand : Command
{
    public DocumentIdentifier Identifier { get; init; }

    public string Content { get; init; }

    public string LanguageId { get; init; }
}
