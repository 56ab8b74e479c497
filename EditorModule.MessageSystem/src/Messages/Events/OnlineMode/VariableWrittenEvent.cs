/*
 * Handed to the plug-ins when a variable's value was written to the device.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class VariableWrittenEvent : Event
{
    public Guid VariableUId { get; init; }

    public Guid ComponentUId { get; init; }
}
