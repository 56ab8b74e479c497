/*
 * Raised by the plug-in that owns a connection-settings component once its settings are
 * applied; holds the credentials and the device address.
 */
using EditorModule.MessageSystem;

namespace EditorModule.Messages.Events;

public sealed class ConnectionSettingsAppliedEvent : Event
{
    public string Login { get; init; }

    public string Password { get; init; }

    public string IpAddress { get; init; }

    public string Port { get; init; }

    public Guid ConnectionSettingsComponentUId { get; init; }
}
