/*
 * Published when a value entered for a variable was rejected; names the variable, its component
 * and the reason.
 */
using MessageBus;

namespace OnlineMode.Messages.Events;

public sealed class VariableValueParsingFailedEvent(Guid variableUId, Guid componentUId, string errorMessage) : Event
{
    public Guid VariableUId { get; } = variableUId;

    public Guid ComponentUId { get; } = componentUId;

    public string ErrorMessage { get; } = errorMessage;
}
