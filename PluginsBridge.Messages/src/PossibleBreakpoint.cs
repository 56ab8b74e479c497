/*
 * The places in one file of a component where a breakpoint can be set.
 */
using System.Collections.Immutable;

namespace PluginsBridge.Messages;

public sealed class PossibleBreakpoint(Guid componentUId, string fileName, ImmutableArray<DocumentRange> ranges)
{
    public Guid ComponentUId { get; } = componentUId;

    public string FileName { get; } = fileName;

    public ImmutableArray<DocumentRange> Ranges { get; } = ranges;
}
