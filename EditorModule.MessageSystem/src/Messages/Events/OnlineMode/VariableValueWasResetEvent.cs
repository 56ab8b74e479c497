/*
 * Raised by a plug-in when the user dropped the prepared value of a variable.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class VariableValueWasResetEvent : Event
{
    public Guid VariableUId { get; init; }
}
