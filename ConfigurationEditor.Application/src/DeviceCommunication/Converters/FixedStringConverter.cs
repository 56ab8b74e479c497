/*
 * Writes text into the fixed-size, zero-padded byte fields of the CsDev structures: UTF-8 for names
 * and ids, ASCII for IP addresses. Longer text is cut at the field size; null counts as empty.
 */
using System.Text;

namespace ConfigurationEditor.DeviceCommunication.Converters;

public static class FixedStringConverter
{
    public static byte[] ToUtf8Bytes(string? text, int size) => ToBytes(text, size, Encoding.UTF8);

    public static byte[] ToAsciiBytes(string? text, int size) => ToBytes(text, size, Encoding.ASCII);

    private static byte[] ToBytes(string? text, int size, Encoding encoding)
    {
        var field = new byte[size];
        var bytes = encoding.GetBytes(text ?? string.Empty);
        Array.Copy(bytes, field, Math.Min(bytes.Length, size));
        return field;
    }
}
