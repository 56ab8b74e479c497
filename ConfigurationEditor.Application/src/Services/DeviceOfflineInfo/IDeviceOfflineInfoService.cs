using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceOfflineInfo;

/// <summary>
/// Service for reading offline device information from files and providing
/// device parameters for both real and emulated devices
/// </summary>
internal interface IDeviceOfflineInfoService
{
    /// <summary>
    /// Scans device configuration folders and builds device catalog
    /// </summary>
    List<DeviceOfflineInfoService.DeviceCategory> ReadFileInfo(string? rootFilePath = null, bool forceRead = false);
    
    /// <summary>
    /// Finds specific device information by name and firmware version
    /// </summary>
    DeviceInfo? FindDevice(string deviceName, string firmwareVersion);

    /// <summary>
    /// Finds device with image by device name (first device with image for name)
    /// </summary>
    DeviceInfo? FindDeviceWithImageByName(string deviceName);

    /// <summary>
    /// Creates DeviceParameters for device emulator from PRG file
    /// </summary>
    DeviceParameters ReadDeviceParameters(string prgFileName);
}
