/*
 * Published when a plug-in stops showing online values of a program.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events.OnlineMode;

public sealed class ProgramMonitoringStoppedEvent(Guid programComponentUId) : Event
{
    public Guid ProgramComponentUId { get; } = programComponentUId;
}
