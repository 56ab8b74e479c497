/*
 * Published by ProjectTree when a new project file has been created.
 */
using MessageBus;

namespace ProjectTree.Messages.Events;

public sealed class ProjectCreatedEvent(string fileName) : Event
{
    public string FileName { get; } = fileName;
}
