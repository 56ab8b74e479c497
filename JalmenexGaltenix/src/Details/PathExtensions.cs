/*
 * Folders of the program: the per-user data folder (settings.json lives there).
 */
namespace JalmenexGaltenix.Infrastructure.Details;

public static class PathExtensions
{
    public static string UserAppDataPath { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "GaltenixIDE");
}
