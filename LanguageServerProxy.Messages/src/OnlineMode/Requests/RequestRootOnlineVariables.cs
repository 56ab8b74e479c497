/*
 * Asks the language server for the variables a file declares in an online session.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class RequestRootOnlineVariables : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public string FileName { get; init; }

    public Func<ImmutableArray<VariableItem>, Task> OnSuccess { get; init; }

    public Func<Task> OnFailure { get; init; }
}
