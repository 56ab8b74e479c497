/*
 * The file access of ProjectTree, as direct calls (IFileSystemManager) and as an agent taking
 * FileSystemManagerMessage; InjectModule binds one instance to both.
 */
using System.Text;
using AgentModel;
using AgentModel.Contract;
using ProjectTree.Application.Messages.FileSystem;

namespace ProjectTree.Infrastructure.Details;

internal sealed class FileSystemManager : BaseAgent<FileSystemManagerMessage>, IFileSystemManager
{
    private static readonly Encoding Utf8 = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);

    public FileSystemManager(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        RegisterHandler<WriteFile>(async c =>
        {
            try
            {
                await WriteAllText(c.FileName, c.Text);
            }
            catch (Exception ex)
            {
                await c.OnFailed(ex);
                return;
            }

            await c.OnWritten();
        });
    }

    public bool FileExists(string fileName) => File.Exists(fileName);

    public Task<string> ReadAllText(string fileName) => File.ReadAllTextAsync(fileName, Utf8);

    public Task WriteAllText(string fileName, string text)
    {
        CreateFolderOf(fileName);
        return File.WriteAllTextAsync(fileName, text, Utf8);
    }

    public async Task<bool> CreateFile(string fileName, string text)
    {
        if (File.Exists(fileName))
            return false;

        await WriteAllText(fileName, text);
        return true;
    }

    public void MoveFile(string fileName, string newFileName)
    {
        CreateFolderOf(newFileName);
        File.Move(fileName, newFileName, overwrite: false);
    }

    private static void CreateFolderOf(string fileName)
    {
        var folder = Path.GetDirectoryName(fileName);
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
    }
}
