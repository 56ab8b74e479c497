/*
 * Empty query message asking for the session id; it carries no data.
 */
namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class LoadSessionId
    {
        public LoadSessionId()
        {
        }
    }
}
