/*
 * Recorded when forced hashes appear, either after none or at initialization.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Events;

internal sealed class ForcedVariableDiscovered : DomainEvent
{
}
