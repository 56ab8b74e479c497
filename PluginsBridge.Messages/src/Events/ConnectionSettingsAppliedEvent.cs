/*
 * Published when a connection-settings plug-in applied its settings; holds the credentials and
 * the device address.
 */
using MessageBus;

namespace PluginsBridge.Messages.Events;

public sealed class ConnectionSettingsAppliedEvent(
    string login,
    string password,
    string ipAddress,
    string port,
    Guid connectionSettingsComponentUId,
    Guid projectId)
    : Event
{
    public string Login { get; } = login;

    public string Password { get; } = password;

    public string IpAddress { get; } = ipAddress;

    public string Port { get; } = port;

    public Guid ConnectionSettingsComponentUId { get; } = connectionSettingsComponentUId;

    public Guid ProjectId { get; } = projectId;
}
