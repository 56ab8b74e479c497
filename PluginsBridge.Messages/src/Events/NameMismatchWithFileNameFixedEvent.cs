/*
 * Published when a plug-in reports that a component's name and file name agree again.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class NameMismatchWithFileNameFixedEvent(Guid componentUId, Guid projectId) : Event
{
    public Guid ComponentUId { get; } = componentUId;

    public Guid ProjectId { get; } = projectId;
}
