/*
 * Asks the language server for the forced variables of an online session; OnSuccess gets their
 * hashes.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class RequestForceVariables : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public Func<ImmutableArray<string>, Task> OnSuccess { get; init; }

    public Func<Task> OnFailure { get; init; }
}
