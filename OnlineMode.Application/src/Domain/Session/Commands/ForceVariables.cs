/*
 * Command listing the ids of variables to force; the ids are not checked for empty values or
 * duplicates.
 */
using System.Collections.Immutable;
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class ForceVariables : AggregateCommand
{
    public ForceVariables(ImmutableArray<Guid> variableIds) => VariableIds = variableIds;
    public ImmutableArray<Guid> VariableIds { get; }
}
