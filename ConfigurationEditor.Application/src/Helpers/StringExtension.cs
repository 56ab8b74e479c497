/*
 * Writes text as UTF-8 into a byte array of exactly size bytes, zero-padded when shorter and cut
 * off at size bytes when longer.
 */
using System;
using System.Text;

namespace ConfigurationEditor.Application.Helpers;

public static class StringExtension
{
    public static byte[] ToByteArray(this string text, int size)
    {
        var data = new byte[size];
        var bytes = Encoding.UTF8.GetBytes(text);
        Array.Copy(bytes, data, Math.Min(bytes.Length, size));
        return data;
    }
}
