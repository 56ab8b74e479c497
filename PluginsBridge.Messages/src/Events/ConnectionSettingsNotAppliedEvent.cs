/*
 * Published when a connection-settings plug-in could not apply its settings; names the settings
 * component and the plug-in.
 */
using MessageBus;
using UniformResourceName;

namespace PluginsBridge.Messages.Events;

public sealed class ConnectionSettingsNotAppliedEvent : Event
{
    public Guid ConnectionSettingsComponentUId { get; init; }

    public Urn PluginUrn { get; init; }
}
