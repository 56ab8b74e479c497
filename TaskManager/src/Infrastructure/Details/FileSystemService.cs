/*
 * IFileSystemService on the local file system.
 */
using TaskManager.Application;

namespace TaskManager.Infrastructure.Details;

/// <summary>
/// Checks, reads and writes whole text files on the local disk; writing first creates the file's
/// folder and any missing parents, skipped only when the resolved path is a root.
/// </summary>
internal sealed class FileSystemService : IFileSystemService
{
    public bool Exists(string fileName) => File.Exists(fileName);

    public Task<string> ReadAllText(string fileName) => File.ReadAllTextAsync(fileName);

    public Task WriteAllText(string fileName, string text)
    {
        if (Path.GetDirectoryName(Path.GetFullPath(fileName)) is { Length: > 0 } folder)
            Directory.CreateDirectory(folder);
        return File.WriteAllTextAsync(fileName, text);
    }
}
