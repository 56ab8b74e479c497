/*
 * Raised by a plug-in when it starts showing online values of a program.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class ProgramMonitoringStartedEvent : Event
{
    public Guid ProgramComponentUId { get; init; }

    public string FileName { get; init; }
}
