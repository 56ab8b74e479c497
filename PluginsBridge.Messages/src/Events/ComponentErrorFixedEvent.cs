/*
 * Published when a plug-in reports that an error of one of its components is gone.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class ComponentErrorFixedEvent(Guid componentUId, Guid projectId) : Event
{
    public Guid ComponentUId { get; } = componentUId;

    public Guid ProjectId { get; } = projectId;
}
