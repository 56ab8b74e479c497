/*
 * Releases forced variables; OnUnforced runs after the last one answered.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class UnforceOnlineVariables : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public ImmutableArray<string> VariableHashes { get; init; }

    public Func<Task> OnUnforced { get; init; }
}
