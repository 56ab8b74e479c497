/*
 * Recorded whenever a variable gets a prepared value that is not none, identifying the variable
 * and its component.
 */
using System;
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Events;

internal sealed class VariableValuePrepared(Guid variableId, Guid componentUId) : DomainEvent
{
    public Guid VariableId { get; } = variableId;
    public Guid ComponentUId { get; } = componentUId;
}
