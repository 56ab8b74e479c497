/*
 * What is known of one device before it becomes a project component: either a device found on the
 * network or a serial port (FromNative: identity and connection settings from the native handle),
 * or an entry of the offline device catalogue (name, firmware version, program file, picture, change
 * notes and description). Parameters holds the device identity until a configuration is read.
 */
using Avalonia.Media.Imaging;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.DeviceCommunication;

public class DeviceInfo
{
    private DeviceInfo()
    {
    }

    /// <summary>
    /// A catalogue entry: the device name and firmware version from its settings file, and the
    /// program file its configuration is converted from.
    /// </summary>
    public DeviceInfo(string name, string firmwareVersion, string prgFilePath)
    {
        Name = name;
        FirmwareVersion = firmwareVersion;
        PrgFilePath = prgFilePath;
    }

    public string Name { get; init; } = string.Empty;

    public string FirmwareVersion { get; set; } = string.Empty;

    public string PrgFilePath { get; init; } = string.Empty;

    public string FactoryNumber { get; init; } = string.Empty;

    public bool HasPassword { get; init; }

    public DeviceAlgorithm Algorithm { get; init; } = new();

    public DeviceParameters Parameters { get; set; } = new();

    public ConnectionType ConnectionType { get; init; }

    public string Id { get; init; } = string.Empty;

    public string IpAddress { get; init; } = string.Empty;

    public int Port { get; init; }

    public string SerialPort { get; init; } = string.Empty;

    public int Baud { get; init; }

    public byte Parity { get; init; }

    public int DataBit { get; init; }

    public int StopBit { get; init; }

    public int SlaveId { get; init; }

    public Bitmap? Image { get; set; }

    public string WhatsNew { get; set; } = string.Empty;

    public string AboutDevice { get; set; } = string.Empty;

    /// <summary>
    /// A device found over Modbus-TCP.
    /// </summary>
    public static DeviceInfo FromNative(CsDevTcp device) => new()
    {
        Name = device.Info.Name,
        FirmwareVersion = device.Info.FirmwareVersion,
        FactoryNumber = device.Info.FactoryNumber,
        HasPassword = device.Info.HasPassword != 0,
        Algorithm = FromNative(device.Info.Algorithm),
        Parameters = IdentityOf(device.Info),
        ConnectionType = ConnectionType.TCP,
        Id = device.Info.Id,
        IpAddress = device.IpAddress,
        Port = device.Port
    };

    /// <summary>
    /// A device found on a serial port (also the USB virtual COM port); the aggregates and the
    /// device service reach it through the RTU calls.
    /// </summary>
    public static DeviceInfo FromNative(CsDevRtu device) => new()
    {
        Name = device.Info.Name,
        FirmwareVersion = device.Info.FirmwareVersion,
        FactoryNumber = device.Info.FactoryNumber,
        HasPassword = device.Info.HasPassword != 0,
        Algorithm = FromNative(device.Info.Algorithm),
        Parameters = IdentityOf(device.Info),
        ConnectionType = ConnectionType.RTU,
        Id = device.Info.Id,
        SerialPort = device.SerialPort ?? string.Empty,
        Baud = device.Baud,
        Parity = device.Parity,
        DataBit = device.DataBit,
        StopBit = device.StopBit,
        SlaveId = device.SlaveId
    };

    /// <summary>
    /// A copy of the catalogue part of this entry (name, firmware version, program file, picture
    /// and texts), for showing a template without changing the cached entry.
    /// </summary>
    public DeviceInfo TemplateInfoCopy() => new(Name, FirmwareVersion, PrgFilePath)
    {
        Image = Image,
        WhatsNew = WhatsNew,
        AboutDevice = AboutDevice
    };

    private static DeviceAlgorithm FromNative(CsDevAlgo algorithm) =>
        new(algorithm.Name, algorithm.Group, algorithm.Number, algorithm.Version);

    private static DeviceParameters IdentityOf(CsDevInfo info) => new()
    {
        DeviceName = info.Name,
        FirmwareVersion = info.FirmwareVersion,
        SerialNumber = info.FactoryNumber,
        DeviceId = info.Id,
        HasPassword = info.HasPassword != 0,
        Algorithm = FromNative(info.Algorithm)
    };
}
