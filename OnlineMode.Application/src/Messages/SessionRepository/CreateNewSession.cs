/*
 * Message that opens a session with the given id, with an optional domain event handler stored as
 * an Option.
 */
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Messages.SessionRepository
{
    internal class CreateNewSession
    {
        public int SessionId { get; }

        public Option<DomainEventHandler> Handler { get; }

        public CreateNewSession(int sessionId, DomainEventHandler handler = null)
        {
            SessionId = sessionId;
            Handler = handler;
        }
    }
}
