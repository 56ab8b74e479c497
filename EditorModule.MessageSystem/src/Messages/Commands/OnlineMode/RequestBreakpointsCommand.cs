/*
 * Handed to every plug-in when the IDE polls the breakpoints: a plug-in answers while handling it
 * by AddBreakpoints with the breakpoints it holds. Several plug-ins may answer at once.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using EditorModule.Messages.OnlineMode;

namespace EditorModule.Messages.Commands.OnlineMode;

public sealed class RequestBreakpointsCommand
{
    private readonly ConcurrentQueue<Breakpoint> _breakpoints = new();

    public ImmutableArray<Breakpoint> Breakpoints => [.. _breakpoints];

    public void AddBreakpoints(IEnumerable<Breakpoint> breakpoints)
    {
        foreach (var breakpoint in breakpoints)
            _breakpoints.Enqueue(breakpoint);
    }
}
