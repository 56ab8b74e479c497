/*
 * Raised by a plug-in when a program link was removed from a task.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ProgramUnlinkedFromTaskEvent : Event
{
    public Guid TaskComponentUId { get; init; }

    public string ProgramName { get; init; }

    public int ProgramExecutionOrder { get; init; }
}
