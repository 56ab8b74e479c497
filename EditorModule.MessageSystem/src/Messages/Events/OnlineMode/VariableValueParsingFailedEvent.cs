/*
 * Handed to the plug-ins when a value entered for a variable was rejected.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class VariableValueParsingFailedEvent : Event
{
    public Guid VariableUId { get; init; }

    public Guid ComponentUId { get; init; }

    public string ErrorMessage { get; init; }
}
