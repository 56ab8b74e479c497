/*
 * Asks the main window to show the device connection dialog filled with the current settings; the
 * settings the user confirms come back as a ShowDeviceConnectionSettingViewResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;

namespace JalmenexGaltenix.Messages.Commands;

public class ShowDeviceConnectionSettingViewCommand(
    string user,
    string password,
    string ipAddress,
    string port,
    ReturnAddressHeader<ShowDeviceConnectionSettingViewResult> header)
    : Command<ReturnAddressHeader<ShowDeviceConnectionSettingViewResult>>(header)
{
    public string User { get; } = user;

    public string Password { get; } = password;

    public string IpAddress { get; } = ipAddress;

    public string Port { get; } = port;
}
