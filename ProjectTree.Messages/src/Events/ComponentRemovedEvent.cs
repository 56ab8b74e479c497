/*
 * Published by ProjectTree when a component has been removed from the project.
 */
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ComponentRemovedEvent(Guid removedComponentUId) : Event
{
    public Guid RemovedComponentUId { get; } = removedComponentUId;
}
