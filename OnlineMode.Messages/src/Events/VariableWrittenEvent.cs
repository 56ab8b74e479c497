/*
 * Published when a variable's value was written to the device; names the variable and its component.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class VariableWrittenEvent(Guid variableUId, Guid componentUId) : Event
{
    public Guid VariableUId { get; } = variableUId;

    public Guid ComponentUId { get; } = componentUId;
}
