/*
 * Raised by a plug-in when one of its components can no longer be edited.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ComponentBecameUnavailableEvent : Event
{
    public Guid ComponentUId { get; init; }
}
