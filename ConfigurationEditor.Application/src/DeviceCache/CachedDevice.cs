/*
 * Holds one discovered device as either its TCP or its USB serial descriptor, with Type telling
 * which one is filled. The private constructor leaves the factories as the only way in: FromTcp
 * fills only TcpDevice, and FromRtu fills only RtuDevice.
 */
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.Application.DeviceCache;

public class CachedDevice
{
    public ConnectionType Type { get; }
    public CsDevTcp? TcpDevice { get; }
    public CsDevRtu? RtuDevice { get; }

    private CachedDevice(ConnectionType type, CsDevTcp? tcpDevice = null, CsDevRtu? rtuDevice = null)
    {
        Type = type;
        TcpDevice = tcpDevice;
        RtuDevice = rtuDevice;
    }

    public static CachedDevice FromTcp(CsDevTcp device)
        => new(ConnectionType.TCP, tcpDevice: device);

    public static CachedDevice FromRtu(CsDevRtu device)
        => new(ConnectionType.USB, rtuDevice: device);

    /// <summary>
    /// Takes the info from whichever descriptor Type points at. If Type and the filled descriptor
    /// disagree, it throws InvalidOperationException rather than returning default info.
    /// </summary>
    public CsDevInfo GetInfo()
    {
        return Type switch
        {
            ConnectionType.TCP when TcpDevice.HasValue => TcpDevice.Value.Info,
            ConnectionType.USB when RtuDevice.HasValue => RtuDevice.Value.Info,
            _ => throw new InvalidOperationException(
                $"Invalid device state: Type={Type}, TcpDevice={TcpDevice.HasValue}, RtuDevice={RtuDevice.HasValue}")
        };
    }

    /// <summary>
    /// Returns true only for a TCP entry; otherwise device is the default struct and carries no
    /// real device.
    /// </summary>
    public bool TryGetTcpDevice(out CsDevTcp device)
    {
        if (Type == ConnectionType.TCP && TcpDevice.HasValue)
        {
            device = TcpDevice.Value;
            return true;
        }

        device = default;
        return false;
    }

    public bool TryGetRtuDevice(out CsDevRtu device)
    {
        if (Type == ConnectionType.USB && RtuDevice.HasValue)
        {
            device = RtuDevice.Value;
            return true;
        }

        device = default;
        return false;
    }
}
