/*
 * Published when the device answers (again or with changed state): what it is, whether it starts
 * its application on power-up and runs it now, and the connection settings in use. The login is
 * passed as the setting's User.
 */
using MessageBus;

namespace DeviceCommunication.Messages.Events;

public sealed class DeviceConnectedEvent(
    string deviceName,
    string deviceVersion,
    string deviceModel,
    string deviceModification,
    bool isAutorunMode,
    string ipAddress,
    string port,
    string login,
    string password,
    bool isApplicationRunning) : Event
{
    public string DeviceName { get; } = deviceName;

    public string DeviceVersion { get; } = deviceVersion;

    public string DeviceModel { get; } = deviceModel;

    public string DeviceModification { get; } = deviceModification;

    public bool IsAutorunMode { get; } = isAutorunMode;

    public string IpAddress { get; } = ipAddress;

    public string Port { get; } = port;

    public string Login { get; } = login;

    public string Password { get; } = password;

    public bool IsApplicationRunning { get; } = isApplicationRunning;
}
