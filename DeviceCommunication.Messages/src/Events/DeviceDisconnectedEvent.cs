/*
 * Published when the device has been disconnected, with the connection settings it used. The
 * constructor's third argument is the login (the device setting calls it User).
 */
using MessageBus;

namespace DeviceCommunication.Messages.Events;

public sealed class DeviceDisconnectedEvent(string ipAddress, string port, string login, string password) : Event
{
    public string IpAddress { get; } = ipAddress;

    public string Port { get; } = port;

    public string Login { get; } = login;

    public string Password { get; } = password;
}
