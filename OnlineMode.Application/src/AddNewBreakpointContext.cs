/*
 * Carries one add-breakpoint request: the breakpoints to add, plus the header that is completed
 * when the request ends, whether it succeeds or fails.
 */
using System.Collections.Immutable;
using AgentModel.Messages;
using PluginsBridge.Messages;

namespace OnlineMode.Application;

public readonly struct AddNewBreakpointContext(
    ImmutableArray<Breakpoint> breakpoints,
    CompletionHeader header
)
{
    public ImmutableArray<Breakpoint> Breakpoints { get; } = breakpoints;
    public CompletionHeader Header { get; } = header;
}
