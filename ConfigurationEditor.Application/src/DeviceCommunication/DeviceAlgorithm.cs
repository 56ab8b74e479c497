/*
 * The algorithm (firmware program) a device runs: name, group, number and version. The name is
 * the device's factory name when it is set.
 */
namespace ConfigurationEditor.DeviceCommunication;

public class DeviceAlgorithm
{
    public DeviceAlgorithm()
    {
    }

    public DeviceAlgorithm(string name, string group, string number, string version)
    {
        Name = name;
        Group = group;
        Number = number;
        Version = version;
    }

    public string Name { get; set; } = string.Empty;

    public string Group { get; set; } = string.Empty;

    public string Number { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;
}
