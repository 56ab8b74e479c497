/*
 * Published when a program link of a task moved to another execution order in a plug-in.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class ProgramLinkOrderChangedEvent(
    Guid taskComponentUId,
    string programName,
    int oldOrder,
    int newOrder,
    Guid projectId)
    : Event
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public string ProgramName { get; } = programName;

    public int OldOrder { get; } = oldOrder;

    public int NewOrder { get; } = newOrder;

    public Guid ProjectId { get; } = projectId;
}
