/*
 * A program of the project: its source files and the instance name under which a task runs it.
 */
using System.Collections.Immutable;

namespace ProjectTree.Messages;

public sealed class ProgramComponent : ProjectComponent
{
    public ImmutableArray<string> FileNames { get; init; } = ImmutableArray<string>.Empty;

    public string InstanceName { get; init; } = string.Empty;
}
