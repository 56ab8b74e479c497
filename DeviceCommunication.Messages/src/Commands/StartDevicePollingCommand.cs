/*
 * Starts polling the device at the given address with the given credentials, expecting the given
 * target identity. The state changes are published as events; there is no reply.
 */
using MessageBus;

namespace DeviceCommunication.Messages.Commands;

public class StartDevicePollingCommand : Command
{
    public string Login { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public string IpAddress { get; init; } = string.Empty;

    public string Port { get; init; } = string.Empty;

    public string TargetId { get; init; } = string.Empty;

    public string TargetVersion { get; init; } = string.Empty;

    public string Modification { get; init; } = string.Empty;
}
