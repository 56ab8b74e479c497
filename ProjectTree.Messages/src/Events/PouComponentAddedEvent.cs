/*
 * Published by ProjectTree when a program organisation unit has been added to the project.
 */
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class PouComponentAddedEvent(ProjectComponent component) : Event
{
    public ProjectComponent Component { get; } = component;
}
