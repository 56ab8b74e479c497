/*
 * Writes several prepared values in one batch; OnWritten runs after the last write answered.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class WriteOnlineVariableValues : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public ImmutableArray<PreparedOnlineVariableData> PreparedData { get; init; }

    public Func<Task> OnWritten { get; init; }
}
