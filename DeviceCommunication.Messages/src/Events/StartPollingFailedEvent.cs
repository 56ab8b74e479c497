/*
 * Published when the first poll of a device fails, with the error for the user and the connection settings in use.
 * The login is passed as the setting's User.
 */
using MessageBus;

namespace DeviceCommunication.Messages.Events;

public sealed class StartPollingFailedEvent(
    string errorMessage,
    string errorTitle,
    string ipAddress,
    string port,
    string login,
    string password) : Event
{
    public string ErrorMessage { get; } = errorMessage;

    public string ErrorTitle { get; } = errorTitle;

    public string IpAddress { get; } = ipAddress;

    public string Port { get; } = port;

    public string Login { get; } = login;

    public string Password { get; } = password;
}
