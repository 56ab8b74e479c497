/*
 * Empty marker telling the main presenter to leave online mode.
 */
namespace Application.Messages.MainPresenter
{
    public sealed class DisableOnlineMode
    {
    }
}
