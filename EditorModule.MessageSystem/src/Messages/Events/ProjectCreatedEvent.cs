/*
 * Handed to the plug-ins when a project was created; holds the project file name.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ProjectCreatedEvent : Event
{
    public string FileName { get; init; }
}
