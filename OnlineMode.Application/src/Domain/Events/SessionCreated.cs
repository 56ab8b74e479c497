/*
 * Domain event carrying the integer id of a newly created session.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Events;

internal class SessionCreated(int sessionId) : DomainEvent
{
    public int SessionId { get; } = sessionId;
}
