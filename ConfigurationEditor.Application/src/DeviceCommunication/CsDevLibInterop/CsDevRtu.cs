/*
 * The handle of a CsDev device reached over a serial line (Modbus-RTU, also the USB virtual COM
 * port): port name, baud rate, parity, data bits, stop bits, slave address and the device
 * identity.
 */
using System.Runtime.InteropServices;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
public struct CsDevRtu
{
    public const int SerialPortSize = 64;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = SerialPortSize)]
    public string SerialPort;

    public int Baud;

    public byte Parity;

    public int DataBit;

    public int StopBit;

    public int SlaveId;

    public CsDevInfo Info;

    public static CsDevRtu Create() => new()
    {
        SerialPort = string.Empty,
        Info = CsDevInfo.Create()
    };
}
