/*
 * Raised by a plug-in when the user added breakpoints.
 */
using System.Collections.Immutable;
using EditorModule.MessageSystem;
using EditorModule.Messages.OnlineMode;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class EnabledBreakpointsAddedEvent : Event
{
    public ImmutableArray<Breakpoint> Breakpoints { get; init; }
}
