/*
 * Handed to the plug-ins when the connection to the device was lost; holds the error and the
 * connection it had.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class DeviceConnectionLostEvent : Event
{
    public string ErrorMessage { get; init; }

    public string ErrorTitle { get; init; }

    public string IpAddress { get; init; }

    public string Login { get; init; }

    public string Password { get; init; }

    public string Port { get; init; }
}
