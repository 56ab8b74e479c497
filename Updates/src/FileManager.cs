/*
 * Forwards each call directly to the System.IO static methods behind IFileManager, so the services
 * can be handed a different file system.
 */
namespace Updates;

internal class FileManager : IFileManager
{
    public Task<string> ReadAllText(string fileName) => File.ReadAllTextAsync(fileName);

    /// <summary>
    /// Enumeration is lazy, and paths are yielded as the directory walk finds them.
    /// </summary>
    public IEnumerable<string> ScanDirectory(string path, string searchPattern, SearchOption searchOption) =>
        Directory.EnumerateFiles(path, searchPattern, searchOption);

    public void CreateDirectory(string directory) => Directory.CreateDirectory(directory);

    public Task WriteAllBytes(string fileName, byte[] bytes) => File.WriteAllBytesAsync(fileName, bytes);

    public bool ExistsFile(string fileName) => File.Exists(fileName);

    public void DeleteFile(string fileName) => File.Delete(fileName);

    /// <summary>
    /// Passing true overwrites an existing destination instead of throwing.
    /// </summary>
    public void MoveFile(string sourceFileName, string destFileName) => File.Move(sourceFileName, destFileName, true);

    public Task WriteAllText(string path, string contents) => File.WriteAllTextAsync(path, contents);
}
