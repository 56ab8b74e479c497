/*
 * Handed to the plug-ins when a variable's value is prepared and waits to be written.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events.OnlineMode;

public sealed class VariableReadyToWriteToDeviceEvent : Event
{
    public Guid VariableUId { get; init; }

    public Guid ComponentUId { get; init; }
}
