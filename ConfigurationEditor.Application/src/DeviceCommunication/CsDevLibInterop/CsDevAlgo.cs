/*
 * The algorithm descriptor of a CsDev device as the native library lays it out: name, group,
 * number and version, each a fixed 32-byte UTF-8 field padded with zero bytes. The getters decode
 * a field up to its first zero byte and give an empty string for a default (unset) struct.
 */
using System.Runtime.InteropServices;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

[StructLayout(LayoutKind.Sequential)]
public struct CsDevAlgo
{
    public const int FieldSize = 32;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = FieldSize)]
    public byte[] NameBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = FieldSize)]
    public byte[] GroupBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = FieldSize)]
    public byte[] NumberBytes;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = FieldSize)]
    public byte[] VersionBytes;

    public readonly string Name => NativeText.FromUtf8(NameBytes);

    public readonly string Group => NativeText.FromUtf8(GroupBytes);

    public readonly string Number => NativeText.FromUtf8(NumberBytes);

    public readonly string Version => NativeText.FromUtf8(VersionBytes);

    /// <summary>
    /// A descriptor whose fields all have their full size, ready to be filled or marshalled.
    /// </summary>
    public static CsDevAlgo Create() => new()
    {
        NameBytes = new byte[FieldSize],
        GroupBytes = new byte[FieldSize],
        NumberBytes = new byte[FieldSize],
        VersionBytes = new byte[FieldSize]
    };
}
