/*
 * Raised by a plug-in when an error it reported for a component is gone.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ComponentErrorFixedEvent : Event
{
    public Guid ComponentUId { get; init; }
}
