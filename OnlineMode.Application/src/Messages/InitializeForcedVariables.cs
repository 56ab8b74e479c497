/*
 * Internal aggregate command carrying forced variable ids as an immutable array of strings, set
 * once in the constructor.
 */
using System.Collections.Immutable;
using AgentModel;

namespace OnlineMode.Application.Messages
{
    internal sealed class InitializeForcedVariables : AggregateCommand
    {
        public ImmutableArray<string> ForcedVariableIds { get; }

        public InitializeForcedVariables(ImmutableArray<string> forcedVariableIds) =>
            ForcedVariableIds = forcedVariableIds;
    }
}
