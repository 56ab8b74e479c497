/*
 * Decodes the fixed-size, zero-padded text fields of the CsDev structures: the bytes up to the
 * first zero byte (or the whole field), as UTF-8 or ASCII. A missing field gives an empty string.
 */
using System.Text;

namespace ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

internal static class NativeText
{
    public static string FromUtf8(byte[]? field) => Decode(field, Encoding.UTF8);

    public static string FromAscii(byte[]? field) => Decode(field, Encoding.ASCII);

    private static string Decode(byte[]? field, Encoding encoding)
    {
        if (field is null)
            return string.Empty;

        var length = Array.IndexOf(field, (byte)0);
        return encoding.GetString(field, 0, length < 0 ? field.Length : length);
    }
}
