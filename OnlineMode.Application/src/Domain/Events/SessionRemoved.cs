/*
 * Domain event carrying the integer id of a session that was removed.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Events;

internal sealed class SessionRemoved(int sessionId) : DomainEvent
{
    public int SessionId { get; } = sessionId;
}
