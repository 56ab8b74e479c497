/*
 * The file access of ProjectTree: IFileSystemManager for direct calls, and
 * FileSystemManagerMessage for the same work sent to the FileSystemManager agent (one shared
 * instance serves both). Paths are full paths.
 */
namespace ProjectTree.Application.Messages.FileSystem;

public interface IFileSystemManager
{
    bool FileExists(string fileName);

    Task<string> ReadAllText(string fileName);

    /// <summary>
    /// Writes the text, making the folder when it is missing.
    /// </summary>
    Task WriteAllText(string fileName, string text);

    /// <summary>
    /// Writes the text only when the file does not exist yet; answers whether it wrote.
    /// </summary>
    Task<bool> CreateFile(string fileName, string text);

    /// <summary>
    /// Renames a file; a target that exists already is not overwritten (IOException).
    /// </summary>
    void MoveFile(string fileName, string newFileName);
}

public abstract record FileSystemManagerMessage;

/// <summary>
/// Writes a file and then runs OnWritten (OnFailed with the error).
/// </summary>
public sealed record WriteFile(string FileName, string Text, Func<Task> OnWritten, Func<Exception, Task> OnFailed) : FileSystemManagerMessage;
