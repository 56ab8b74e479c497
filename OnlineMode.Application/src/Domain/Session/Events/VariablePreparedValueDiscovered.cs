/*
 * Recorded when the first prepared value appears in a session that had none.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Events;

internal sealed class VariablePreparedValueDiscovered : DomainEvent;
