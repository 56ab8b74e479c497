/*
 * Published when a program link of a task no longer resolves; holds the error to show and the
 * image key of the link's new state.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class ProgramLinkBecameInvalidEvent(
    Guid taskComponentUId,
    int programLinkOrder,
    string programName,
    string errorTitle,
    string errorMessage,
    string image,
    Guid projectId)
    : Event
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public int ProgramLinkOrder { get; } = programLinkOrder;

    public string ProgramName { get; } = programName;

    public string ErrorTitle { get; } = errorTitle;

    public string ErrorMessage { get; } = errorMessage;

    public string Image { get; } = image;

    public Guid ProjectId { get; } = projectId;
}
