/*
 * Domain event carrying the id of the task component from which all programs were unlinked.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Events;

internal sealed class AllProgramUnlinkedFromTask(Guid taskComponentUId) : DomainEvent
{
    internal Guid TaskComponentUId { get; } = taskComponentUId;
}
