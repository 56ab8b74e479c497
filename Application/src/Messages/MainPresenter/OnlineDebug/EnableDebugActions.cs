/*
 * Empty marker telling the main presenter to enable debugging actions.
 */
namespace Application.Messages.MainPresenter.OnlineDebug
{
    public sealed class EnableDebugActions
    {
    }
}
