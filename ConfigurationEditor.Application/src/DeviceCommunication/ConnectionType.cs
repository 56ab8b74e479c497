/*
 * How a device is reached: Modbus-TCP, a serial line (Modbus-RTU) or the USB virtual COM port;
 * Unknown for a device known only from a program file.
 */
namespace ConfigurationEditor.DeviceCommunication;

public enum ConnectionType
{
    Unknown,
    TCP,
    RTU,
    USB
}
