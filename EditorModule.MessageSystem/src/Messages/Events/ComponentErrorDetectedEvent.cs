/*
 * Raised by a plug-in when it finds an error in one of its components.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ComponentErrorDetectedEvent : Event
{
    public Guid ComponentUId { get; init; }
}
