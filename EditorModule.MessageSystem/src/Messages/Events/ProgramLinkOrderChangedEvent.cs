/*
 * Raised by a plug-in when a program link of a task moved to another execution order.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ProgramLinkOrderChangedEvent : Event
{
    public Guid TaskComponentUId { get; init; }

    public string ProgramName { get; init; }

    public int OldOrder { get; init; }

    public int NewOrder { get; init; }
}
