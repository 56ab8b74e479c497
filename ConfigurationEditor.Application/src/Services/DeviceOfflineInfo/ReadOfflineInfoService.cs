/*
 * Wraps the file system access used to build the offline device library: it locates the default
 * folder, lists folders and files, and reads capped text, pictures and settings file attributes.
 * Every method catches its own exceptions and returns an empty list or null instead. A missing
 * folder or a bad file therefore only removes that entry from the scan.
 */
using Avalonia.Media.Imaging;
using System.Xml;

namespace ConfigurationEditor.Application.Services.DeviceOfflineInfo;

public class ReadOfflineInfoService : IReadOfflineInfoService
{
    public const string ExtensionPlugings = "ExtensionPlugins";
    public const string ConfigurationEditor = nameof(ConfigurationEditor);
    public const string Configuration = "Configurations";
    public const string AutoDetectionConfigurations = nameof(AutoDetectionConfigurations);

    /// <summary>
    /// The default root is fixed relative to the application base directory, under
    /// ExtensionPlugins, ConfigurationEditor, Configurations and AutoDetectionConfigurations in
    /// turn.
    /// </summary>
    public string GetAutoDetectionCofigurationFolder()
    {
       var dataPath = GetApplicationDataPath();
       return Path.Combine(dataPath, ReadOfflineInfoService.ExtensionPlugings, ReadOfflineInfoService.ConfigurationEditor, Configuration, AutoDetectionConfigurations);
    }

    private string GetApplicationDataPath()
    {
        return AppContext.BaseDirectory;
    }

    public List<string> GetSubfolders(string folderPath)
{
    try
    {
        return Directory.GetDirectories(folderPath).ToList();
    }
    catch
    {
        return new List<string>();
    }
}

public List<string> GetFiles(string folderPath, string pattern = "*")
{
    try
    {
        return Directory.GetFiles(folderPath, pattern).ToList();
    }
    catch
    {
        return new List<string>();
    }
}

/// <summary>
/// With maxLength of zero or less the whole file is read. Otherwise a single Read call takes at
/// most maxLength characters, for example 1000 for change notes, so longer text is cut. An empty
/// file gives an empty string and a read error gives null.
/// </summary>
public string? ReadTextFile(string filePath, int maxLength = 0)
{
    try
    {
        if (maxLength <= 0)
        {
            return File.ReadAllText(filePath);
        }

        using var reader = new StreamReader(filePath);
        char[] buffer = new char[maxLength + 1];
        int charsRead = reader.Read(buffer, 0, maxLength);
        return charsRead > 0 ? new string(buffer, 0, charsRead) : string.Empty;
    }
    catch
    {
        return null;
    }
}

/// <summary>
/// Any failure to open or decode the picture gives null.
/// </summary>
public Bitmap? LoadImage(string fileName)
{
    try
    {
        return new Avalonia.Media.Imaging.Bitmap(fileName);
    }
    catch
    {
    }
    return null;
}

/// <summary>
/// Takes attributes of the root XML element; a missing attribute reads as an empty string, and a
/// missing Protocol child element leaves ProtocolName null. The result is returned only when Name
/// and Version are non-empty, and any load or parse error gives null.
/// </summary>
public ConfigFileInfo? ReadConfiguration(string fileName)
{
    try
    {
        var xmlDocument = new XmlDocument();
        xmlDocument.Load(fileName);

        var rootNode = xmlDocument.DocumentElement;

        if (rootNode != null)
        {
            var configInfo = new ConfigFileInfo
            {
                UniqueId = rootNode.GetAttribute("UniqueId"),
                Name = rootNode.GetAttribute("Name"),
                Version = ConfigFileInfo.ConvertVersion(rootNode.GetAttribute("Version")),
                Path = rootNode.GetAttribute("Path"),
                Hash = rootNode.GetAttribute("Hash"),
                ProtocolName = rootNode["Protocol"]?.GetAttribute("Name") ?? null!
            };

            if (!string.IsNullOrEmpty(configInfo.Name) && !string.IsNullOrEmpty(configInfo.Version))
            {
                return configInfo;
            }
        }
    }
    catch
    {
    }
    return null;
}
}
