/*
 * Answer to SetBreakpointsCommand: the breakpoints the language server set.
 */
using System.Collections.Immutable;

namespace LanguageServerProxy.Messages.OnlineMode.Responses;

public sealed class SetBreakpointsResult
{
    public ImmutableArray<Breakpoint> Breakpoints { get; init; }
}
