/*
 * Published by ProjectTree when a program has been linked to a task under a link name.
 */
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProgramLinkedToTaskEvent(Guid taskComponentUId, string linkName, string taskName) : Event
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public string LinkName { get; } = linkName;

    public string TaskName { get; } = taskName;
}
