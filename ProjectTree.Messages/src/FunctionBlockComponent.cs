/*
 * A function block of the project, known by its source files.
 */
using System.Collections.Immutable;

namespace ProjectTree.Messages;

public sealed class FunctionBlockComponent : ProjectComponent
{
    public ImmutableArray<string> FileNames { get; init; } = ImmutableArray<string>.Empty;
}
