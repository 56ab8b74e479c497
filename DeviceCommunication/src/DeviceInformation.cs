/*
 * Holds the target id, version and modification expected of a device, the same values
 * DeviceSetting carries beside its credentials.
 */
namespace DeviceCommunication;

internal readonly struct DeviceInformation
{
    public string TargetId { get; }
    public string TargetVersion { get; }
    public string Modification { get; }

    public DeviceInformation(string targetId, string targetVersion, string modification)
    {
        TargetId = targetId;
        TargetVersion = targetVersion;
        Modification = modification;
    }
}
