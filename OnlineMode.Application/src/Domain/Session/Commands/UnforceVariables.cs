/*
 * Counterpart of ForceVariables: it carries the ids of variables to unforce, stored without
 * checks.
 */
using System.Collections.Immutable;
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class UnforceVariables : AggregateCommand
{
    public UnforceVariables(ImmutableArray<Guid> variableIds) => VariableIds = variableIds;
    public ImmutableArray<Guid> VariableIds { get; }
}
