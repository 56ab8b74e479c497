/*
 * Raised by a plug-in when a program link of a task no longer resolves; holds the error to show
 * and the image key of the link's new state.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ProgramLinkBecameInvalidEvent : Event
{
    public Guid TaskComponentUId { get; init; }

    public int ProgramLinkOrder { get; init; }

    public string ProgramName { get; init; }

    public string ErrorTitle { get; init; }

    public string ErrorMessage { get; init; }

    public string Image { get; init; }
}
