/*
 * Asks the plug-in that owns a connection-settings component to apply its settings; it gets no
 * reply on the bus.
 */
using MessageBus;
using UniformResourceName;

namespace PluginsBridge.Messages.Commands;

public class ConnectToDeviceCommand : Command
{
    public Urn ConnectionSettingsPluginUrn { get; init; }

    public Guid SettingsComponentUId { get; init; }
}
