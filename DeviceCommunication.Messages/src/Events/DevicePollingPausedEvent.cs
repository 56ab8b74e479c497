/*
 * Published when polling of the device has been paused, with the connection settings it used. The
 * constructor's third argument is the login (the device setting calls it User).
 */
using MessageBus;

namespace DeviceCommunication.Messages.Events;

public sealed class DevicePollingPausedEvent(string ipAddress, string port, string login, string password) : Event
{
    public string IpAddress { get; } = ipAddress;

    public string Port { get; } = port;

    public string Login { get; } = login;

    public string Password { get; } = password;
}
