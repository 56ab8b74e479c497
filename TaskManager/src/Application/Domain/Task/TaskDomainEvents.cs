/*
 * What a change of a task recorded. The plug-in raises the editor events of ProjectTree's concern
 * from them (name, links, link state, errors); a change of a parameter concerns only the task's
 * tabs.
 */
using System.Collections.Immutable;
using AgentModel;

namespace TaskManager.Application.Domain.Task;

public sealed class TaskRenamed(Guid taskUId, string oldName, string newName) : DomainEvent
{
    public Guid TaskUId { get; } = taskUId;
    public string OldName { get; } = oldName;
    public string NewName { get; } = newName;
}

public sealed class TaskParameterChanged(Guid taskUId, TaskParameter parameter) : DomainEvent
{
    public Guid TaskUId { get; } = taskUId;
    public TaskParameter Parameter { get; } = parameter;
}

/// <summary>
/// Programs were linked; ExecutionOrders holds the position each name got, in the same order.
/// </summary>
public sealed class ProgramsLinked(Guid taskUId, ImmutableArray<string> programNames, ImmutableArray<int> executionOrders) : DomainEvent
{
    public Guid TaskUId { get; } = taskUId;
    public ImmutableArray<string> ProgramNames { get; } = programNames;
    public ImmutableArray<int> ExecutionOrders { get; } = executionOrders;
}

public sealed class ProgramUnlinked(Guid taskUId, string programName, int executionOrder) : DomainEvent
{
    public Guid TaskUId { get; } = taskUId;
    public string ProgramName { get; } = programName;
    public int ExecutionOrder { get; } = executionOrder;
}

public sealed class ProgramLinkMoved(Guid taskUId, string programName, int oldOrder, int newOrder) : DomainEvent
{
    public Guid TaskUId { get; } = taskUId;
    public string ProgramName { get; } = programName;
    public int OldOrder { get; } = oldOrder;
    public int NewOrder { get; } = newOrder;
}

public sealed class ProgramLinkBecameInvalid(Guid taskUId, string taskName, string programName, int executionOrder) : DomainEvent
{
    public Guid TaskUId { get; } = taskUId;
    public string TaskName { get; } = taskName;
    public string ProgramName { get; } = programName;
    public int ExecutionOrder { get; } = executionOrder;
}

public sealed class ProgramLinkBecameValid(Guid taskUId, string programName, int executionOrder) : DomainEvent
{
    public Guid TaskUId { get; } = taskUId;
    public string ProgramName { get; } = programName;
    public int ExecutionOrder { get; } = executionOrder;
}

public sealed class TaskErrorDetected(Guid taskUId) : DomainEvent
{
    public Guid TaskUId { get; } = taskUId;
}

public sealed class TaskErrorFixed(Guid taskUId) : DomainEvent
{
    public Guid TaskUId { get; } = taskUId;
}
