/*
 * Asks the language server for the diagnostics of a document; OnSuccess gets them.
 */
using LanguageServerProxy.Messages.CommandResults;

namespace LanguageServerProxy.Messages.Commands;

public sealed class RequestDiagnosticsCommand : ILanguageServerMessage
{
    public DocumentIdentifier Identifier { get; init; }

    public Func<RequestDiagnosticsResult, Task> OnSuccess { get; init; }
}
