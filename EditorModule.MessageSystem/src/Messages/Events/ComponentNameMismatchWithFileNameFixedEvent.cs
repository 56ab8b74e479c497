/*
 * Raised by a plug-in when a component's name and file name agree again.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ComponentNameMismatchWithFileNameFixedEvent : Event
{
    public Guid ComponentUId { get; init; }
}
