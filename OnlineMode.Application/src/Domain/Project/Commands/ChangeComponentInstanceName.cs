/*
 * Command renaming a program instance by component id; the project ignores ids that belong to
 * functions or function blocks.
 */
using AgentModel;

namespace OnlineMode.Application.Domain.Project.Commands;

public class ChangeComponentInstanceName : AggregateCommand
{
    public ChangeComponentInstanceName(Guid componentUId, string newInstanceName)
    {
        ComponentUId = componentUId;
        NewInstanceName = newInstanceName;
    }

    public Guid ComponentUId { get; }

    public string NewInstanceName { get; }
}
