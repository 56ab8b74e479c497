/*
 * Published when the user added breakpoints in a plug-in.
 */
using System.Collections.Immutable;
using MessageBus;

namespace PluginsBridge.Messages.Events.OnlineMode;

public sealed class BreakpointsAddedEvent(ImmutableArray<Breakpoint> breakpoints) : Event
{
    public ImmutableArray<Breakpoint> Breakpoints { get; } = breakpoints;
}
