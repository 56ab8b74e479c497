/*
 * Asks the language server for the diagnostics of a document; OnSuccess gets them, OnFailureV2
 * runs when the request fails.
 */
using LanguageServerProxy.Messages.Responses.Diagnostics;

namespace LanguageServerProxy.Messages.Requests;

public sealed class DiagnosticsRequest : ILanguageServerMessage
{
    public DocumentIdentifier Identifier { get; init; }

    public Func<DiagnosticResponse, Task> OnSuccess { get; init; }

    public Func<Task> OnFailureV2 { get; init; }
}
