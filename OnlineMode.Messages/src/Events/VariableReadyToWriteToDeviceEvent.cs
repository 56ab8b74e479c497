/*
 * Published when a variable's value is prepared and waits to be written to the device; names the variable and its component.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class VariableReadyToWriteToDeviceEvent(Guid variableUId, Guid componentUId) : Event
{
    public Guid VariableUId { get; } = variableUId;

    public Guid ComponentUId { get; } = componentUId;
}
