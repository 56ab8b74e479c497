/*
 * Published when the user entered a new value for an online variable in a plug-in.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events.OnlineMode;

public sealed class VariableValueChangedEvent(
    Guid variableUId,
    string newValue,
    bool isForced,
    bool isWriteImmediately)
    : Event
{
    public Guid VariableUId { get; } = variableUId;

    public string NewValue { get; } = newValue;

    public bool IsForced { get; } = isForced;

    public bool IsWriteImmediately { get; } = isWriteImmediately;
}
