/*
 * Raised by a plug-in when a component's name differs from the name of its file.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ComponentNameMismatchWithFileNameDetectedEvent : Event
{
    public Guid ComponentUId { get; init; }

    public string ComponentName { get; init; }

    public string FileName { get; init; }
}
