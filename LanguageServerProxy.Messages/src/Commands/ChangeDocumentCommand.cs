/*
 * Sends the whole new text of an open document; OnSuccess gets the new semantic highlighting,
 * OnFailure runs when the change or the highlighting request fails.
 */
using LanguageServerProxy.Messages.CommandResults;

namespace LanguageServerProxy.Messages.Commands;

public sealed class ChangeDocumentCommand : ILanguageServerMessage
{
    public DocumentIdentifier Identifier { get; init; }

    public string Content { get; init; }

    public Func<ChangeDocumentResult, Task> OnSuccess { get; init; }

    public Func<Task> OnFailure { get; init; }
}
