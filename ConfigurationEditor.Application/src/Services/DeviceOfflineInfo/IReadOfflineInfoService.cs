/*
 * Abstracts file access for the offline catalog: listing folders and files, reading text and
 * configuration files, and loading Avalonia bitmaps.
 */
using Avalonia.Media.Imaging;

namespace ConfigurationEditor.Application.Services.DeviceOfflineInfo;

public interface IReadOfflineInfoService
{
    string GetAutoDetectionCofigurationFolder();
    List<string> GetSubfolders(string folderPath);
    List<string> GetFiles(string folderPath, string pattern = "*");
    string ReadTextFile(string filePath, int maxLength = 0);
    ConfigFileInfo ReadConfiguration(string fileName);
    Bitmap LoadImage(string fileName);
}
