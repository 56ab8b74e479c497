/*
 * The handle of a CsDev device reached over Modbus-TCP: its IP address as a 16-byte ASCII field
 * padded with zero bytes, the TCP port and the device identity. IpAddress decodes the field and
 * is empty for a default struct.
 */
using System.Runtime.InteropServices;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

[StructLayout(LayoutKind.Sequential)]
public struct CsDevTcp
{
    public const int IpAddressSize = 16;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = IpAddressSize)]
    public byte[] IpAddressBytes;

    public int Port;

    public CsDevInfo Info;

    public readonly string IpAddress => NativeText.FromAscii(IpAddressBytes);

    public static CsDevTcp Create() => new()
    {
        IpAddressBytes = new byte[IpAddressSize],
        Info = CsDevInfo.Create()
    };
}
