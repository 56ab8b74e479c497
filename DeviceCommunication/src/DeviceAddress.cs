/*
 * Pairs a device's IP address with its port, both kept as unparsed strings.
 */
namespace DeviceCommunication;

internal readonly struct DeviceAddress
{
    internal string IpAddress { get; }
    internal string Port { get; }

    internal DeviceAddress(string ipAddress, string port)
    {
        IpAddress = ipAddress;
        Port = port;
    }
}
