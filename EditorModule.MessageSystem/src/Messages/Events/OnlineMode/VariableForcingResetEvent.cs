/*
 * Raised by a plug-in when the user released a forced variable.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class VariableForcingResetEvent : Event
{
    public Guid VariableUId { get; init; }
}
