/*
 * Published when a plug-in starts showing online values of a program.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events.OnlineMode;

public sealed class ProgramMonitoringStartedEvent(Guid programComponentUId, string fileName) : Event
{
    public Guid ProgramComponentUId { get; } = programComponentUId;

    public string FileName { get; } = fileName;
}
