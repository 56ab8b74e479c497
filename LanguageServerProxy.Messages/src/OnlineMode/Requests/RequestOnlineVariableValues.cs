/*
 * Asks the language server to read the values of listed variables in one batch; OnSuccess runs
 * once for each variable read.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class RequestOnlineVariableValues : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public ImmutableArray<string> VariableHashes { get; init; }

    public Func<VariableItem, Task> OnSuccess { get; init; }

    public Func<Task> OnFailure { get; init; }
}
