/*
 * Scans a three-level folder tree under a root (category folder, then device folder, then version
 * folder) and builds an in-memory list of categories, devices and their versions. Each version's
 * files are read through ReadOfflineInfoService. The last successful scan and its root path are
 * kept. Repeated ReadFileInfo calls for the same root, including the default root used by
 * FindDevice and FindDeviceWithImageByName, therefore return the same list without reading the
 * disk again. ReadDeviceParameters stands apart: it turns one program file into device parameters
 * through the wrapper, JSON deserialization and a mapper.
 */
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.Mapping;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Encodings.Web;

namespace ConfigurationEditor.Application.Services.DeviceOfflineInfo;

internal class DeviceOfflineInfoService : IDeviceOfflineInfoService
{
    public const string FileNamePatternForCfg = "*.owencfg";
    public const string FileNamePatternForImage = "*_picture.png";
    public const string FileNamePatternForChanges = "*_changelog.txt";
    public const string FileNamePatternForDescription = "*_description.txt";
    public const string FileNamePatternForPrg = "*.prg";

    /// <summary>
    /// Caps, in characters, on how much of the change notes and description files is read; longer
    /// text is cut off.
    /// </summary>
    public const int MaxTextLengthChanges = 1000;
    public const int MaxTextLengthDescription = 1000;

    private readonly ReadOfflineInfoService _readService;
    private readonly ICsDevWrapper _csDevWrapper;
    private readonly JsonSerializerOptions _jsonOptions;

    /// <summary>
    /// Cache of the last scan that found at least one category, paired with _lastReadRootPath; both
    /// are null when nothing is cached.
    /// </summary>
    private List<DeviceCategory>? _lastReadDeviceCategoryList;
    private string? _lastReadRootPath;

    /// <summary>
    /// One device folder together with every version folder that produced a DeviceInfo; Name is the
    /// first version's name, or empty when there are no versions.
    /// </summary>
    internal class DeviceName
    {
        public string Name
        {
            get
            {
                return DeviceVersions.Count > 0 ? DeviceVersions[0].Name : string.Empty;
            }
        }
        public List<DeviceInfo> DeviceVersions { get; } = new List<DeviceInfo>();
    }

    internal class DeviceCategory
    {
        public DeviceCategory(string categoryName)
        {
            Name = categoryName;
            DeviceNames = new List<DeviceName>();
        }

        public string Name { get; }
        public List<DeviceName> DeviceNames { get; }
    }

    public DeviceOfflineInfoService(ReadOfflineInfoService readService, ICsDevWrapper csDevWrapper)
    {
        _readService = readService;
        _csDevWrapper = csDevWrapper;
        // Property names must match the JSON exactly, including case, and no property is skipped
        // on serialization.
        _jsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, // без лишних \u
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = false,
            DefaultIgnoreCondition = JsonIgnoreCondition.Never,
            WriteIndented = false
        };
    }

    /// <summary>
    /// Only these known category folder names are accepted; any other name, or an empty one, yields
    /// null, and ReadFileInfo then skips that folder and everything below it.
    /// </summary>
    private string? ConvertCategoryFolderToName(string folderName)
    {
        if (string.IsNullOrEmpty(folderName))
            return null;

        switch (folderName)
        {
            case "AYRA360":
                return "АЙРА-360";
            case "ContactlessStarters":
                return "Бесконтактные пускатели";
            case "Gateways":
                return "Сетевые шлюзы";
            case "ModulesAI":
                return "Модули аналогового ввода";
            case "ModulesAO":
                return "Модули аналогового вывода";
            case "ModulesCircuits":
                return "Модули параметров электрической сети";
            case "ModulesDI":
                return "Модули дискретного ввода";
            case "ModulesDio":
                return "Модули дискретного ввода - вывода";
            case "ModulesDO":
                return "Модули дискретного вывода";
            case "MotorProtectionDevices":
                return "Устройства защиты";
            case "PowerSupplies":
                return "Блоки питания";
            case "Sensors":
                return "Датчики";
            default:
                break;
        }
        return null;
    }

    /// <summary>
    /// Device folder names are used unchanged, so only an empty name causes a skip.
    /// </summary>
    private string ConvertDeviceFolderToName(string folderName)
    {
        return folderName;
    }

    /// <summary>
    /// Unless forceRead is set, returns the cached list when the root matches the last successful
    /// scan, ignoring case; for example, a call with "C:\Cfg" after a scan of "c:\cfg" returns the
    /// cache. A null or empty root means the auto-detection folder under the application base
    /// directory.
    /// </summary>
    public List<DeviceCategory>? ReadFileInfo(string? rootFilePath = null, bool forceRead = false)
    {
        if (string.IsNullOrEmpty(rootFilePath))
        {
            rootFilePath = _readService.GetAutoDetectionCofigurationFolder();
        }

        if (!forceRead && string.Compare(_lastReadRootPath, rootFilePath, StringComparison.OrdinalIgnoreCase) == 0)
        {
            return _lastReadDeviceCategoryList;
        }

        // The cache is dropped before scanning. A scan that finds nothing therefore leaves no old
        // list behind, and the next call scans again.
        _lastReadRootPath = null;
        _lastReadDeviceCategoryList = null;

        var categoryList = new List<DeviceCategory>();

        foreach (var folder in _readService.GetSubfolders(rootFilePath))
    {
        string currentDir = Path.GetFileName(folder);
        string? keyWord = ConvertCategoryFolderToName(currentDir);
        if (string.IsNullOrEmpty(keyWord))
            continue;

        var category = new DeviceCategory(keyWord);

        foreach (var subFolder in _readService.GetSubfolders(folder))
        {
            currentDir = Path.GetFileName(subFolder);
            keyWord = ConvertDeviceFolderToName(currentDir);
            if (string.IsNullOrEmpty(keyWord))
                continue;

            DeviceName deviceName = new DeviceName();

            foreach (var subSubFolder in _readService.GetSubfolders(subFolder))
            {
                var deviceInfo = ProcessVersionFolder(subSubFolder);
                if (deviceInfo != null)
                {
                    deviceName.DeviceVersions.Add(deviceInfo);
                }
            }

            // Devices with no usable version, and categories with no device, are left out.
            if (deviceName.DeviceVersions.Count > 0)
            {
                category.DeviceNames.Add(deviceName);
            }
        }

        if (category.DeviceNames.Count > 0)
        {
            categoryList.Add(category);
        }
    }

        // Null rather than an empty list means nothing was found; the lookups below replace it
        // with an empty list.
        if (categoryList.Count == 0)
        {
            return null;
        }
        _lastReadDeviceCategoryList = categoryList;
        _lastReadRootPath = rootFilePath;
        return categoryList;
}

/// <summary>
/// A version folder counts only if it holds a settings file and a program file, and the settings
/// file gives a non-empty name and version; otherwise the result is null. When several files match
/// a pattern, the first one the file system returns is used. Picture, change notes and description
/// are optional and stay unset when absent.
/// </summary>
private DeviceInfo? ProcessVersionFolder(string folderPath)
{
    var cfgFiles = _readService.GetFiles(folderPath, FileNamePatternForCfg);
    if (cfgFiles.Count == 0)
        return null;

    var prgFiles = _readService.GetFiles(folderPath, FileNamePatternForPrg);
    if (prgFiles.Count == 0)
        return null;

    var configFileInfo = _readService.ReadConfiguration(cfgFiles[0]);
    if (configFileInfo == null)
        return null;

    var deviceInfo = new DeviceInfo(configFileInfo.Name, configFileInfo.Version, prgFiles[0]);
    var images = _readService.GetFiles(folderPath, FileNamePatternForImage);
    if (images.Count != 0)
    {
        deviceInfo.Image = _readService.LoadImage(images[0]);
    }

    images = _readService.GetFiles(folderPath, FileNamePatternForChanges);
    if (images.Count != 0)
    {
        // An unreadable text file gives an empty string here instead of null.
        deviceInfo.WhatsNew = _readService.ReadTextFile(images[0], MaxTextLengthChanges) ?? string.Empty;
    }

    images = _readService.GetFiles(folderPath, FileNamePatternForDescription);
    if (images.Count != 0)
    {
        deviceInfo.AboutDevice = _readService.ReadTextFile(images[0], MaxTextLengthDescription) ?? string.Empty;
    }
    return deviceInfo;
}

/// <summary>
/// Any exception, an empty conversion result or a null deserialization result all yield null, so
/// callers cannot tell these failures apart.
/// </summary>
public DeviceParameters? ReadDeviceParameters(string prgFileName)
{
    try
    {
        string xmlParameter = _csDevWrapper.ConvertLocalPrgFileToJson(prgFileName);
        if (!string.IsNullOrEmpty(xmlParameter))
        {
            DeviceConfigModel.DeviceConfig? config = JsonSerializer.Deserialize<DeviceConfigModel.DeviceConfig>(xmlParameter, _jsonOptions);
            if (config != null)
            {
                return DeviceConfigMapper.MapToDomain(config);
            }
        }

    }
    catch (Exception)
    {        
    }
    return null;
}

/// <summary>
/// Uses the default-root scan, cached after the first success. Walks categories, then devices, then
/// versions, and returns the first entry whose name and firmware version both match, ignoring case.
/// Returns null when nothing matches or nothing was found.
/// </summary>
public DeviceInfo? FindDevice(string deviceName, string firmwareVersion)
{
    var deviceCategoryList = ReadFileInfo() ?? new List<DeviceCategory>();
    foreach (var deviceCategory in deviceCategoryList)
    {
        foreach (var device in deviceCategory.DeviceNames)
        {
            foreach (var deviceVersion in device.DeviceVersions)
            {
                if (string.Compare(deviceVersion.Name, deviceName, StringComparison.OrdinalIgnoreCase) == 0 &&
                   string.Compare(deviceVersion.FirmwareVersion, firmwareVersion, StringComparison.OrdinalIgnoreCase) == 0)
                    return deviceVersion;
            }
        }
    }
    return null;
}

/// <summary>
/// Like FindDevice, but ignores the version and takes the first name match that has a loaded
/// picture. A version without a picture is passed over in favour of a later one that has one.
/// </summary>
public DeviceInfo? FindDeviceWithImageByName(string deviceName)
{
    var deviceCategoryList = ReadFileInfo() ?? new List<DeviceCategory>();
    foreach (var deviceCategory in deviceCategoryList)
    {
        foreach (var device in deviceCategory.DeviceNames)
        {
            foreach (var deviceVersion in device.DeviceVersions)
            {
                if (string.Compare(deviceVersion.Name, deviceName, StringComparison.OrdinalIgnoreCase) == 0 &&
                    deviceVersion.Image != null)
                    return deviceVersion;
            }
        }
    }
    return null;
}

}
