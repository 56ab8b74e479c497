/*
 * Published when a plug-in reports that one of its components can no longer be edited.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class ComponentBecameUnavailableEvent(Guid componentUId, Guid projectId) : Event
{
    public Guid ComponentUId { get; } = componentUId;

    public Guid ProjectId { get; } = projectId;
}
