/*
 * Command telling the project to drop the first program, function or function block that has this
 * component id.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Project.Commands;

public class RemoveComponent : AggregateCommand
{
    public RemoveComponent(Guid componentUId)
    {
        ComponentUId = componentUId;
    }

    public Guid ComponentUId { get; }
}
