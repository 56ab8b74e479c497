/*
 * Handed to the plug-ins when the device is connected; holds what the device reported and the
 * connection used.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class DeviceConnectedEvent : Event
{
    public string DeviceName { get; init; }

    public string DeviceModel { get; init; }

    public string DeviceModification { get; init; }

    public string DeviceVersion { get; init; }

    public string IpAddress { get; init; }

    public bool IsApplicationRunning { get; init; }

    public bool IsAutorunMode { get; init; }

    public string Login { get; init; }

    public string Password { get; init; }

    public string Port { get; init; }
}
