/*
 * Published when a program link of a task resolves again; holds the image key of the link's
 * new state.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class ProgramLinkBecomeValidEvent(
    Guid taskComponentUId,
    int programLinkOrder,
    string programName,
    string image,
    Guid projectId)
    : Event
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public int ProgramLinkOrder { get; } = programLinkOrder;

    public string ProgramName { get; } = programName;

    public string Image { get; } = image;

    public Guid ProjectId { get; } = projectId;
}
