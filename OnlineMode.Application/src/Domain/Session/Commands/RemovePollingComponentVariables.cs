/*
 * Command to drop the polled variables of one component; an empty component id is rejected with
 * ArgumentException at construction.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class RemovePollingComponentVariables : AggregateCommand
{
    public RemovePollingComponentVariables(Guid componentUId)
    {
        if (componentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(componentUId));
        }

        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
