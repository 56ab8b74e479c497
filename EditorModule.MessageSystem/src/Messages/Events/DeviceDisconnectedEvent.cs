/*
 * Handed to the plug-ins when the device was disconnected; holds the connection it had.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class DeviceDisconnectedEvent : Event
{
    public string IpAddress { get; init; }

    public string Login { get; init; }

    public string Password { get; init; }

    public string Port { get; init; }
}
