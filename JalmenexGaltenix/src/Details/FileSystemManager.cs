/*
 * The file operations the application jobs use (IFileSystemManager): whether a file exists, the
 * files of a folder matching a pattern (none for a missing folder) and a file's text.
 */
using Application;
using FunctionalProgramming;

namespace JalmenexGaltenix.Infrastructure.Details;

public sealed class FileSystemManager : IFileSystemManager
{
    public bool ExistsFile(string fileName) => File.Exists(fileName);

    public Task<FList<string>> ScanDirectory(string path, string searchPattern, SearchOption searchOption) =>
        Task.Run(() => Directory.Exists(path)
            ? Directory.EnumerateFiles(path, searchPattern, searchOption).ToFList()
            : FList<string>.Empty);

    public Task<string> ReadFile(string fileName) => File.ReadAllTextAsync(fileName);
}
