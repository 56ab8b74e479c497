/*
 * Raised by a plug-in when a program link of a task resolves again; holds the image key of the
 * link's new state.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ProgramLinkBecomeValidEvent : Event
{
    public Guid TaskComponentUId { get; init; }

    public int ProgramLinkOrder { get; init; }

    public string ProgramName { get; init; }

    public string Image { get; init; }
}
