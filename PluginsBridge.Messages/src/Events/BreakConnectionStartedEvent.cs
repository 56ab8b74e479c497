/*
 * Published when the user starts breaking the device connection in a plug-in.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class BreakConnectionStartedEvent(Guid projectId) : Event
{
    public Guid ProjectId { get; } = projectId;
}
