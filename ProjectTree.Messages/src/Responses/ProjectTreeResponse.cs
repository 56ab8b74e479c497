/*
 * Reply to LoadProjectTreeQuery: the open project (IsEmpty when none is open) and its components
 * in tree order (a parent before its children). Kind is one of Device, Program, Function,
 * FunctionBlock, TaskManager, Task, CommunicationInterface, CommunicationComponent,
 * ConfiguratorDevice; FileNames are full paths; ProgramLinks are the ordered program instance
 * names linked to a task.
 */
using System.Collections.Immutable;
using MessageBus;
using UniformResourceName;

namespace ProjectTree.Messages.Responses;

public sealed class ProjectTreeResponse : Message
{
    public bool IsEmpty { get; init; }

    public Guid ProjectUId { get; init; }

    public string ProjectFileName { get; init; } = string.Empty;

    public string TargetUId { get; init; } = string.Empty;

    public ImmutableArray<ProjectTreeNode> Nodes { get; init; } = ImmutableArray<ProjectTreeNode>.Empty;
}

public sealed class ProjectTreeNode
{
    public Guid UniqueId { get; init; }

    /// <summary>
    /// Guid.Empty for the root.
    /// </summary>
    public Guid ParentUId { get; init; }

    public string Name { get; init; } = string.Empty;

    public string Kind { get; init; } = string.Empty;

    public string TargetComponentId { get; init; } = string.Empty;

    public Urn PluginUrn { get; init; }

    public ImmutableArray<string> FileNames { get; init; } = ImmutableArray<string>.Empty;

    public ImmutableArray<string> ProgramLinks { get; init; } = ImmutableArray<string>.Empty;
}
