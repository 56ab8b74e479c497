/*
 * Empty query message asking for the session; it carries no data.
 */
namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class LoadSession
    {
        public LoadSession()
        {
        }
    }
}
