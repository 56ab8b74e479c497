/*
 * Asks the language server for the semantic highlighting of a document; OnSuccess gets it.
 */
using LanguageServerProxy.Messages.Responses;

namespace LanguageServerProxy.Messages.Requests;

public sealed class RequestHighlight : ILanguageServerMessage
{
    public DocumentIdentifier Identifier { get; init; }

    public Func<RedrawHighlight, Task> OnSuccess { get; init; }
}
