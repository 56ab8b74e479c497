/*
 * The domain events of the project: what a change of the project did. Project records them, and
 * the jobs publish their bus counterparts after the change is stored. ProgramsLinkedToTask,
 * ProgramUnlinkedFromTask, ProgramLinkOrderChanged and ComponentNameChanged are also the messages
 * the plug-in events (through PluginsBridge) are turned into for their agents.
 */
using System.Collections.Immutable;
using AgentModel;
using ProjectTree.Application.Domain.Project;
using UniformResourceName;

namespace ProjectTree.Application.Domain.Events;

/// <summary>
/// A program, function or function block was added.
/// </summary>
public sealed class PouAdded(ComponentSnapshot component) : DomainEvent
{
    public ComponentSnapshot Component { get; } = component;
}

/// <summary>
/// A component of another kind was added.
/// </summary>
public sealed class ComponentAdded(ComponentSnapshot component) : DomainEvent
{
    public ComponentSnapshot Component { get; } = component;
}

/// <summary>
/// A task manager was added.
/// </summary>
public sealed class TaskManagerAdded(ComponentSnapshot component) : DomainEvent
{
    public ComponentSnapshot Component { get; } = component;
}

public sealed class ComponentRemoved(ComponentSnapshot component) : DomainEvent
{
    public ComponentSnapshot Component { get; } = component;
}

/// <summary>
/// The component's name or file names changed; Component is its new state.
/// </summary>
public sealed class ComponentChanged(ComponentSnapshot component) : DomainEvent
{
    public ComponentSnapshot Component { get; } = component;
}

public sealed class InstanceNameChanged(Guid componentUId, string newInstanceName) : DomainEvent
{
    public Guid ComponentUId { get; } = componentUId;
    public string NewInstanceName { get; } = newInstanceName;
}

public sealed class ProgramLinked(Guid taskComponentUId, string linkName, string taskName) : DomainEvent
{
    public Guid TaskComponentUId { get; } = taskComponentUId;
    public string LinkName { get; } = linkName;
    public string TaskName { get; } = taskName;
}

public sealed class ProgramUnlinked(Guid taskComponentUId, string linkName) : DomainEvent
{
    public Guid TaskComponentUId { get; } = taskComponentUId;
    public string LinkName { get; } = linkName;
}

/// <summary>
/// A plug-in linked programs to a task (PluginsBridge ProgramsLinkedToTaskEvent).
/// </summary>
public sealed class ProgramsLinkedToTask(Guid taskComponentUId, ImmutableArray<string> programNames, ImmutableArray<int> programExecutionOrder)
    : DomainEvent
{
    public Guid TaskComponentUId { get; } = taskComponentUId;
    public ImmutableArray<string> ProgramNames { get; } = programNames;
    public ImmutableArray<int> ProgramExecutionOrder { get; } = programExecutionOrder;
}

/// <summary>
/// A plug-in unlinked a program from a task (PluginsBridge ProgramUnlinkedFromTaskEvent).
/// </summary>
public sealed class ProgramUnlinkedFromTask(Guid taskComponentUId, string programName) : DomainEvent
{
    public Guid TaskComponentUId { get; } = taskComponentUId;
    public string ProgramName { get; } = programName;
}

/// <summary>
/// A plug-in moved a program link of a task (PluginsBridge ProgramLinkOrderChangedEvent).
/// </summary>
public sealed class ProgramLinkOrderChanged(Guid taskComponentUId, string programName, int newOrder) : DomainEvent
{
    public Guid TaskComponentUId { get; } = taskComponentUId;
    public string ProgramName { get; } = programName;
    public int NewOrder { get; } = newOrder;
}

/// <summary>
/// A plug-in renamed a component (PluginsBridge ComponentNameChangedEvent).
/// </summary>
public sealed class ComponentNameChanged(Urn senderPluginUrn, Guid componentUId, string newName) : DomainEvent
{
    public Urn SenderPluginUrn { get; } = senderPluginUrn;
    public Guid ComponentUId { get; } = componentUId;
    public string NewName { get; } = newName;
}
