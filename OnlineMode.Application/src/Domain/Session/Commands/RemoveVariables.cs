/*
 * Command carrying the ids of variables to remove; the list is stored as given, without checks.
 */
using AgentModel;
using FunctionalProgramming;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class RemoveVariables : AggregateCommand
{
    public RemoveVariables(FList<Guid> variableIds)
    {
        VariableIds = variableIds;
    }

    public FList<Guid> VariableIds { get; }
}
