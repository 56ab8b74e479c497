/*
 * Forwarded to the plug-in of a component: stop showing the online values of the named variables.
 */
using System.Collections.Immutable;

namespace EditorModule.Messages.Commands.OnlineMode;

public sealed class RemoveOnlineVariablesCommand
{
    public Guid ComponentUId { get; init; }

    public ImmutableArray<Guid> VariableIds { get; init; } = ImmutableArray<Guid>.Empty;
}
