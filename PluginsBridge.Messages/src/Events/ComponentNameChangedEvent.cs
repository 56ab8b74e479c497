/*
 * Published when the user renamed a component in its plug-in; names the plug-in, the old name
 * and the component with its new name.
 */
using MessageBus;
using UniformResourceName;

namespace PluginsBridge.Messages.Events;

public sealed class ComponentNameChangedEvent(
    Urn senderPluginUrn,
    string oldName,
    Component component,
    Guid projectId)
    : Event
{
    public Urn SenderPluginUrn { get; } = senderPluginUrn;

    public string OldName { get; } = oldName;

    public Component Component { get; } = component;

    public Guid ProjectId { get; } = projectId;
}
