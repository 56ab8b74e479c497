/*
 * Published when a plug-in finds that a component's name differs from the name of its file.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class NameMismatchWithFileNameDetectedEvent(
    Guid componentUId,
    string componentName,
    string fileName,
    Guid projectId)
    : Event
{
    public Guid ComponentUId { get; } = componentUId;

    public string ComponentName { get; } = componentName;

    public string FileName { get; } = fileName;

    public Guid ProjectId { get; } = projectId;
}
