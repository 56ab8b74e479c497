/*
 * The target a login expects the PLC to be: target id and version and the device modification.
 * A blank value is not checked.
 */
namespace PlcCommunicationLibrary.Public;

public sealed class DeviceInfo
{
    public string? TargetID { get; init; }
    public string? TargetVersion { get; init; }
    public string? Modification { get; init; }
}
