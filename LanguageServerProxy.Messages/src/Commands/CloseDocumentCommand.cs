/*
 * Closes a document on the language server.
 */
namespace LanguageServerProxy.Messages.Commands;

public sealed class CloseDocumentCommand : Command
{
    public DocumentIdentifier Identifier { get; init; }
}
