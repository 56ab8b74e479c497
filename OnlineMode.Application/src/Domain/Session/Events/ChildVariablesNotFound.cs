/*
 * Recorded when a requested owner variable has no polled child after polling is rebuilt. It
 * carries the owner's session ID, component, Guid and hash.
 */
using System;
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Events;

internal sealed class ChildVariablesNotFound(int sessionId, Guid componentUId, Guid ownerVariableUId, string ownerVariableHash) : DomainEvent
{
    public int SessionId { get; } = sessionId;
    public Guid ComponentUId { get; } = componentUId;
    public Guid OwnerVariableUId { get; } = ownerVariableUId;
    public string OwnerVariableHash { get; } = ownerVariableHash;
}
