/*
 * The file access of the plug-in (its task files): whether a file exists, its text, and writing a
 * text (the folder is made when missing).
 */
namespace TaskManager.Application;

public interface IFileSystemService
{
    bool Exists(string fileName);

    Task<string> ReadAllText(string fileName);

    Task WriteAllText(string fileName, string text);
}
