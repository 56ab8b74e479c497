/*
 * Published by ProjectTree when a component has a new name; it carries the component as it is now.
 */
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ComponentNameChangedEvent(ProjectComponent changedComponent) : Event
{
    public ProjectComponent ChangedComponent { get; } = changedComponent;
}
