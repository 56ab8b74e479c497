/*
 * A device's configuration: its identity (name, firmware, serial number, id, password flag,
 * algorithm) and the tree of parameter catalogues. CollectParameters lists every parameter of the
 * tree, each catalogue's own parameters before those of its child catalogues.
 */
namespace ConfigurationEditor.DeviceCommunication;

public class DeviceParameters
{
    public string DeviceName { get; set; } = string.Empty;

    public string FirmwareVersion { get; set; } = string.Empty;

    public string SerialNumber { get; set; } = string.Empty;

    /// <summary>
    /// The device id; the IP-change events of the device service carry the new IP address here.
    /// </summary>
    public string DeviceId { get; set; } = string.Empty;

    public bool HasPassword { get; set; }

    public DeviceAlgorithm Algorithm { get; set; } = new();

    public List<ParameterCatalogue> Catalogues { get; set; } = [];

    public IReadOnlyList<Parameter> CollectParameters()
    {
        var parameters = new List<Parameter>();
        foreach (var catalogue in Catalogues)
            catalogue.CollectParameters(parameters);
        return parameters;
    }
}
