/*
 * Raised by a plug-in when the user renamed one of its components; holds the old name and the
 * component with its new name.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ComponentNameChangedEvent : Event
{
    public string OldName { get; init; }

    public Component Component { get; init; }
}
