/*
 * The connection settings the user confirmed in the device connection dialog: credentials,
 * address and the target identity the device must report.
 */
using MessageBus;

namespace JalmenexGaltenix.Messages;

public sealed class ShowDeviceConnectionSettingViewResult : Message
{
    public string User { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public string IpAddress { get; init; } = string.Empty;

    public string Port { get; init; } = string.Empty;

    public string TargetId { get; init; } = string.Empty;

    public string TargetVersion { get; init; } = string.Empty;

    public string Modification { get; init; } = string.Empty;
}
