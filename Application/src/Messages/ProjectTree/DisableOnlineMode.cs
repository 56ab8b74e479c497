/*
 * Empty marker telling the project tree to leave online mode.
 */
namespace Application.Messages.ProjectTree
{
    public sealed class DisableOnlineMode
    {
    }
}
