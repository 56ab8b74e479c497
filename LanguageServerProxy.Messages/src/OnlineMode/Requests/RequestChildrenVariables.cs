/*
 * Asks the language server for the children of a listed variable in an online session.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class RequestChildrenVariables : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public string OwnerVariableHash { get; init; }

    public Func<ImmutableArray<VariableItem>, Task> OnSuccess { get; init; }

    public Func<Task> OnFailure { get; init; }
}
