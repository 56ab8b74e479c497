/*
 * Raised by a plug-in when the user entered a new value for an online variable.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class VariableValueChangedEvent : Event
{
    public Guid VariableUId { get; init; }

    public string NewValue { get; init; }

    public bool IsForced { get; init; }

    public bool IsWriteImmediately { get; init; }
}
