/*
 * The identity of a CsDev device as the native library lays it out: name, firmware version and
 * factory number (32 bytes each), the device id (64 bytes), the algorithm descriptor and a
 * password flag. Text fields are UTF-8 padded with zero bytes. The decoded getters are safe on a
 * default struct (a device state that never got this identity) and give empty strings there.
 */
using System.Runtime.InteropServices;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

[StructLayout(LayoutKind.Sequential)]
public struct CsDevInfo
{
    public const int FieldSize = 32;
    public const int IdSize = 64;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = FieldSize)]
    public byte[] NameBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = FieldSize)]
    public byte[] FirmwareVersionBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = FieldSize)]
    public byte[] FactoryNumberBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = IdSize)]
    public byte[] IdBytes;

    public CsDevAlgo Algorithm;

    /// <summary>
    /// Nonzero when the device asks for a password.
    /// </summary>
    public byte HasPassword;

    public readonly string Name => NativeText.FromUtf8(NameBytes);

    public readonly string FirmwareVersion => NativeText.FromUtf8(FirmwareVersionBytes);

    public readonly string FactoryNumber => NativeText.FromUtf8(FactoryNumberBytes);

    public readonly string Id => NativeText.FromUtf8(IdBytes);

    public static CsDevInfo Create() => new()
    {
        NameBytes = new byte[FieldSize],
        FirmwareVersionBytes = new byte[FieldSize],
        FactoryNumberBytes = new byte[FieldSize],
        IdBytes = new byte[IdSize],
        Algorithm = CsDevAlgo.Create()
    };
}
