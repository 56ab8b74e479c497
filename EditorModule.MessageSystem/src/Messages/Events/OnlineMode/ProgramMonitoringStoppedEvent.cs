/*
 * Raised by a plug-in when it stops showing online values of a program.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class ProgramMonitoringStoppedEvent : Event
{
    public Guid ProgramComponentUId { get; init; }
}
