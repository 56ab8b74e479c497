/*
 * Empty marker telling the project tree that its state is now saved.
 */
namespace Application.Messages.ProjectTree
{
    public sealed class MarkAsSaved
    {
    }
}
