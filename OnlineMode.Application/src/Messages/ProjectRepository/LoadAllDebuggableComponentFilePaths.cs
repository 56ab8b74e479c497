/*
 * Empty query message asking for the file paths of all debuggable components.
 */
namespace OnlineMode.Application.Messages.ProjectRepository
{
    public class LoadAllDebuggableComponentFilePaths
    {
        public LoadAllDebuggableComponentFilePaths()
        {
        }
    }
}
