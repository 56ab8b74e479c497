/*
 * The state of a project as the .galtenix file keeps it: the project's id, the IDE version that
 * wrote it, its revision (raised by each save that follows a change), its device target and
 * modification, its authors and its components. Component file names are relative to the folder
 * of the project file. Every record is immutable; Project builds a new snapshot for each change.
 */
using System.Collections.Immutable;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Project;

public sealed record ProjectSnapshot
{
    public Guid ProjectUId { get; init; }

    public string IdeVersion { get; init; } = string.Empty;

    public int Revision { get; init; }

    public TargetReference Target { get; init; } = new();

    public string Modification { get; init; } = string.Empty;

    public string Authors { get; init; } = string.Empty;

    /// <summary>
    /// In tree order: a parent always comes before its children.
    /// </summary>
    public ImmutableList<ComponentSnapshot> Components { get; init; } = ImmutableList<ComponentSnapshot>.Empty;
}

/// <summary>
/// The device target of a project: its package file name (in the Targets folder), its id and
/// version.
/// </summary>
public sealed record TargetReference
{
    public string FileName { get; init; } = string.Empty;

    public string UId { get; init; } = string.Empty;

    public string Version { get; init; } = string.Empty;
}

public sealed record ComponentSnapshot
{
    public Guid UniqueId { get; init; }

    public ComponentKind Kind { get; init; }

    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// For a program: the name under which tasks link it. Empty for other kinds.
    /// </summary>
    public string InstanceName { get; init; } = string.Empty;

    /// <summary>
    /// The Id of the target component it was made from.
    /// </summary>
    public string TargetComponentId { get; init; } = string.Empty;

    /// <summary>
    /// The editor plug-in of the component.
    /// </summary>
    public Urn PluginUrn { get; init; }

    /// <summary>
    /// Guid.Empty for the root device.
    /// </summary>
    public Guid ParentUId { get; init; }

    /// <summary>
    /// The device the component belongs to (the root device for its own components).
    /// </summary>
    public Guid DeviceUId { get; init; }

    public ImmutableArray<string> FileNames { get; init; } = ImmutableArray<string>.Empty;

    /// <summary>
    /// For a task: the instance names of the programs it runs, in execution order.
    /// </summary>
    public ImmutableArray<string> ProgramLinks { get; init; } = ImmutableArray<string>.Empty;
}
