/*
 * The task manager of a project: its name and the tasks it holds, in the order they were added.
 * A task is added once; removing a task the manager does not hold changes nothing.
 */
using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;

namespace TaskManager.Application.Domain;

public sealed record TaskManagerSnapshot
{
    public Guid UniqueId { get; init; }

    public string Name { get; init; } = string.Empty;

    public ImmutableArray<Guid> TaskUIds { get; init; } = ImmutableArray<Guid>.Empty;
}

public sealed class TaskManager(TaskManagerSnapshot state) : AggregateRoot<Guid>
{
    private TaskManagerSnapshot _state = state;

    public override Guid UniqueId => _state.UniqueId;

    public TaskManagerSnapshot CreateSnapshot() => _state;

    public Result<Unit> AddTask(Guid taskUId)
    {
        if (_state.TaskUIds.Contains(taskUId))
            return new InvalidOperationException(string.Format(Texts.TaskAlreadyAdded, taskUId));

        _state = _state with { TaskUIds = _state.TaskUIds.Add(taskUId) };
        return Prelude.Ok();
    }

    public Result<Unit> RemoveTask(Guid taskUId)
    {
        _state = _state with { TaskUIds = _state.TaskUIds.Remove(taskUId) };
        return Prelude.Ok();
    }

    /// <summary>
    /// The name the project gives the task manager.
    /// </summary>
    public Result<Unit> TakeNameFromProject(string name)
    {
        _state = _state with { Name = name };
        return Prelude.Ok();
    }
}
