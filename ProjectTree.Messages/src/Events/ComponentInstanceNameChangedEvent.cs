/*
 * Published by ProjectTree when a program component has a new instance name.
 */
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ComponentInstanceNameChangedEvent(Guid componentUId, string newInstanceName) : Event
{
    public Guid ComponentUId { get; } = componentUId;

    public string NewInstanceName { get; } = newInstanceName;
}
