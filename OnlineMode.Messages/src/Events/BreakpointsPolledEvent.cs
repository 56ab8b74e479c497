/*
 * Published after the plug-ins were asked for their breakpoints; holds which kinds of breakpoints
 * they have.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class BreakpointsPolledEvent(BreakpointsState state) : Event
{
    public BreakpointsState State { get; } = state;
}
