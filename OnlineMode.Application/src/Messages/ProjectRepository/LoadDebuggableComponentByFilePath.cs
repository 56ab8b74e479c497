/*
 * Internal query message asking for the debuggable component at a given file path.
 */
namespace OnlineMode.Application.Messages.ProjectRepository
{
    internal sealed class LoadDebuggableComponentByFilePath
    {
        public string FilePath { get; }

        public LoadDebuggableComponentByFilePath(string filePath) => FilePath = filePath;
    }
}
