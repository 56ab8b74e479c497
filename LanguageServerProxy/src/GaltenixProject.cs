/*
 * The project whose sources the language server works on. ProjectFilePath is the project file
 * reported to the server as changed after the initialize handshake; the proxy sets it from the
 * Initialize message's source folder: the first *.galtenix file in that folder or in one of its
 * parents, else the folder itself.
 */
namespace LanguageServerProxy;

internal static class GaltenixProject
{
    private const string ProjectFilePattern = "*.galtenix";

    internal static string ProjectFilePath { get; set; } = string.Empty;

    internal static string FindProjectFile(string? stFilesRootPath)
    {
        if (string.IsNullOrEmpty(stFilesRootPath))
            return string.Empty;

        for (var directory = new DirectoryInfo(stFilesRootPath); directory is not null; directory = directory.Parent)
        {
            if (!directory.Exists)
                continue;
            var projectFile = directory.EnumerateFiles(ProjectFilePattern).FirstOrDefault();
            if (projectFile is not null)
                return projectFile.FullName;
        }

        return stFilesRootPath;
    }
}
