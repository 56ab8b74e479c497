/*
 * Published by ProjectTree when a component of the project has been opened.
 */
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ComponentOpenedEvent(ProjectComponent component) : Event
{
    public ProjectComponent Component { get; } = component;
}
