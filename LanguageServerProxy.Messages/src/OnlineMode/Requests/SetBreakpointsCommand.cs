/*
 * Sets breakpoints in an online session; OnSuccess gets the breakpoints the language server set.
 */
using System.Collections.Immutable;
using LanguageServerProxy.Messages.OnlineMode.Responses;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class SetBreakpointsCommand : ILanguageServerMessage
{
    public int SessionId { get; init; }

    public ImmutableArray<BreakpointParameters> Parameters { get; init; }

    public Func<SetBreakpointsResult, Task> OnSuccess { get; init; }

    public Func<Task> OnFailure { get; init; }
}
