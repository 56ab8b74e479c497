/*
 * Query message asking for a task by name; TaskName stays settable after construction.
 */
namespace OnlineMode.Application.Messages.TaskRepository
{
    internal sealed class LoadTaskByName
    {
        internal string TaskName { get; set; }

        public LoadTaskByName(string taskName) => TaskName = taskName;
    }
}
