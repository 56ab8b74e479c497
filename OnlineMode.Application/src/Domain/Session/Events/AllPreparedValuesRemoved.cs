/*
 * Recorded when an update leaves no variable in the session with a prepared value.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Events;

internal sealed class AllPreparedValuesRemoved : DomainEvent;
