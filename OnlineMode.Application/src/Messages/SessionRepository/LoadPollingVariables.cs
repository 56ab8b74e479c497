/*
 * Query message asking for the polling variables of one session id.
 */
namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class LoadPollingVariables
    {
        public int SessionId { get; }

        public LoadPollingVariables(int sessionId) => SessionId = sessionId;
    }
}
