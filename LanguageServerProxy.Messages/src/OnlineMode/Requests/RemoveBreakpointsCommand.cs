/*
 * Removes breakpoints set earlier in an online session.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class RemoveBreakpointsCommand : Command
{
    public int SessionId { get; init; }

    public ImmutableArray<BreakpointParameters> Parameters { get; init; }
}
