/*
 * Empty markers reporting that project creation was cancelled, ended or failed.
 */
namespace Application.Messages.MainPresenter
{
    public sealed class ProjectCreationCancelled
    {
    }

    public sealed class ProjectCreationEnded
    {
    }

    public sealed class ProjectCreationFailed
    {
    }
}
