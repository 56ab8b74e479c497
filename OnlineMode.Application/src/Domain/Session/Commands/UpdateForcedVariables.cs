/*
 * Command carrying the hashes of forced variables; it names variables by hash string rather than
 * by Guid.
 */
using System.Collections.Immutable;
using AgentModel;

namespace OnlineMode.Application.Domain.Session.Commands;

internal sealed class UpdateForcedVariables : AggregateCommand
{
    public UpdateForcedVariables(ImmutableArray<string> forcedVariableHashes)
        => ForcedVariableHashes = forcedVariableHashes;
    public ImmutableArray<string> ForcedVariableHashes { get; }
}
