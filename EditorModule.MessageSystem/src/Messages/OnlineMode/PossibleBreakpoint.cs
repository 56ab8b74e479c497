/*
 * The places in one file of a component where a breakpoint can be set in the online session.
 */
using System.Collections.Immutable;

namespace EditorModule.Messages.OnlineMode;

public sealed class PossibleBreakpoint
{
    public Guid ComponentUId { get; init; }

    public string FileName { get; init; }

    public ImmutableArray<DocumentRange> Ranges { get; init; }
}
