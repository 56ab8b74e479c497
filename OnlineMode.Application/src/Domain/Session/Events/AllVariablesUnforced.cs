/*
 * Recorded when the forced list becomes empty, or on every unforce-all.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Events;

internal sealed class AllVariablesUnforced : DomainEvent;
