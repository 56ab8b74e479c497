/*
 * Published when a plug-in finds an error in one of its components.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class ComponentErrorDetectedEvent(Guid componentUId, Guid projectId) : Event
{
    public Guid ComponentUId { get; } = componentUId;

    public Guid ProjectId { get; } = projectId;
}
