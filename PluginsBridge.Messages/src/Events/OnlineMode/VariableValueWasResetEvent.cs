/*
 * Published when the user dropped the prepared value of a variable in a plug-in.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events.OnlineMode;

public sealed class VariableValueWasResetEvent(Guid variableUId) : Event
{
    public Guid VariableUId { get; } = variableUId;
}
