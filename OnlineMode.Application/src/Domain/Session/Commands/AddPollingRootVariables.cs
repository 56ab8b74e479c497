/*
 * Command naming the component whose root variables are to be polled; construction throws
 * ArgumentException when the id is Guid.Empty.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class AddPollingRootVariables : AggregateCommand
{
    public AddPollingRootVariables(Guid componentUId)
    {
        if (componentUId == Guid.Empty)
        {
            throw new ArgumentException(null, nameof(componentUId));
        }

        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
