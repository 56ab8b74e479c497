/*
 * Sent by the bridge to the plug-in event handler: the id of the current project, which the bus
 * events made from editor events carry (Guid.Empty after a reset, until a new project's id is
 * announced).
 */
namespace PluginsBridge.Application.Messages;

public sealed class ProjectIdChanged(Guid projectId) : IPluginEventHandlerMessage
{
    public Guid ProjectId { get; } = projectId;
}
