/*
 * Published by ProjectTree when the program link of that name has been removed from a task.
 */
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProgramUnlinkedFromTaskEvent(Guid taskComponentUId, string linkName) : Event
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public string LinkName { get; } = linkName;
}
