/*
 * Published by the online-mode context once the debugger stopped and the editor shows the place;
 * names the task component that is suspended.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class DebuggerSuspendedEvent(Guid taskComponentUId) : Event
{
    public Guid TaskComponentUId { get; } = taskComponentUId;
}
