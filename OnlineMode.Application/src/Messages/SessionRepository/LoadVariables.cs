/*
 * Query message asking for the variables of one session id.
 */
namespace OnlineMode.Application.Messages.SessionRepository
{
    internal sealed class LoadVariables
    {
        public int SessionId { get; }

        public LoadVariables(int sessionId) => SessionId = sessionId;
    }
}
