/*
 * A function of the project, known by its source files.
 */
using System.Collections.Immutable;

namespace ProjectTree.Messages;

public sealed class FunctionComponent : ProjectComponent
{
    public ImmutableArray<string> FileNames { get; init; } = ImmutableArray<string>.Empty;
}
