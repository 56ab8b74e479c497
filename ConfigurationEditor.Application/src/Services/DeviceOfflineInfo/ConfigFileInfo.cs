/*
 * Holds the attributes read from a device settings file and normalizes version strings.
 */
namespace ConfigurationEditor.Application.Services.DeviceOfflineInfo;

public class ConfigFileInfo
{
    public string UniqueId { get; set; } = null!;
    public string Name { get; set; } = null!;
    public string Version { get; set; } = null!;
    public string Hash { get; set; } = null!;
    public string Path { get; set; } = null!;
    public string ProtocolName { get; set; } = null!;

    /// <summary>
    /// Prefixes "V" only when the string has at least two characters and starts with an ASCII
    /// digit: "1.0" becomes "V1.0", while "5", "V1.0" and empty stay unchanged.
    /// </summary>
    public static string ConvertVersion(string version)
    {
        if (!string.IsNullOrEmpty(version) && version.Length > 1 && Char.IsAsciiDigit(version[0]))
        {
            version = "V" + version;
        }
        return version;
    }
}
