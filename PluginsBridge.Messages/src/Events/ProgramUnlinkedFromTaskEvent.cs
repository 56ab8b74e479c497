/*
 * Published when a program link was removed from a task in a plug-in.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class ProgramUnlinkedFromTaskEvent(
    Guid taskComponentUId,
    string programName,
    int programExecutionOrder,
    Guid projectId)
    : Event
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public string ProgramName { get; } = programName;

    public int ProgramExecutionOrder { get; } = programExecutionOrder;

    public Guid ProjectId { get; } = projectId;
}
