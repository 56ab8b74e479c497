/*
 * Empty marker telling the project tree that tasks are executing.
 */
namespace Application.Messages.ProjectTree.OnlineDebug
{
    public sealed class MarkTasksAsExecuting
    {
    }
}
