/*
 * Published when the user removed breakpoints in a plug-in.
 */
using System.Collections.Immutable;
using MessageBus;

namespace PluginsBridge.Messages.Events.OnlineMode;

public sealed class BreakpointsRemovedEvent(ImmutableArray<Breakpoint> breakpoints) : Event
{
    public ImmutableArray<Breakpoint> Breakpoints { get; } = breakpoints;
}
