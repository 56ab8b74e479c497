/*
 * Query message asking for the UId of the component at the given file path.
 */
namespace OnlineMode.Application.Messages.ProjectRepository
{
    public class LoadComponentUIdByFilePath
    {
        public string FilePath { get; }

        public LoadComponentUIdByFilePath(string filePath)
        {
            FilePath = filePath;
        }

    }
}
