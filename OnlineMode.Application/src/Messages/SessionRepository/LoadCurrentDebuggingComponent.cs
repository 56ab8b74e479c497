/*
 * Empty query message asking for the component now being debugged.
 */
namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class LoadCurrentDebuggingComponent
    {
        public LoadCurrentDebuggingComponent()
        {
        }
    }
}
