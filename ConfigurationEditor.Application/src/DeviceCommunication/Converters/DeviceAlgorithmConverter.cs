/*
 * Turns a device algorithm into the native algorithm descriptor (32-byte UTF-8 fields).
 */
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.DeviceCommunication.Converters;

/// <summary>
/// Converts a DeviceAlgorithm into a CsDevAlgo by encoding each of its four strings through
/// FixedStringConverter at CsDevAlgo.FieldSize.
/// </summary>
public static class DeviceAlgorithmConverter
{
    /// <summary>
    /// For example, "DI-8" fills 4 bytes and leaves 28 zero bytes, which the CsDevAlgo getters read
    /// back as "DI-8"; text longer than 32 bytes keeps only its first 32.
    /// </summary>
    public static CsDevAlgo ToNative(this DeviceAlgorithm algorithm) => new()
    {
        NameBytes = FixedStringConverter.ToUtf8Bytes(algorithm.Name, CsDevAlgo.FieldSize),
        GroupBytes = FixedStringConverter.ToUtf8Bytes(algorithm.Group, CsDevAlgo.FieldSize),
        NumberBytes = FixedStringConverter.ToUtf8Bytes(algorithm.Number, CsDevAlgo.FieldSize),
        VersionBytes = FixedStringConverter.ToUtf8Bytes(algorithm.Version, CsDevAlgo.FieldSize)
    };
}
