/*
 * Published when the user released a forced variable in a plug-in.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events.OnlineMode;

public sealed class VariableForcingResetEvent(Guid variableUId) : Event
{
    public Guid VariableUId { get; } = variableUId;
}
