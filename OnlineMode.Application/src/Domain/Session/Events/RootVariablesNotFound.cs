/*
 * Recorded when a component has no variable whose owner is the component itself.
 */
using System;
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Events;

internal sealed class RootVariablesNotFound(int sessionId, Guid componentUId) : DomainEvent
{
    public int SessionId { get; } = sessionId;
    public Guid ComponentUId { get; } = componentUId;
}
