/*
 * The repositories of the task manager's aggregates: the tasks, the task managers and the
 * programs of the open project, by id.
 */
using AgentModel.Contract;
using TaskManager.Application;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.DAL;

/// <summary>
/// TaskRepository keeps task snapshots by their UniqueId; each read or change rebuilds a
/// TaskAggregate from the stored snapshot, and a successful change stores the aggregate's
/// CreateSnapshot in its place.
/// </summary>
internal sealed class TaskRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    : AggregateRepository<TaskAggregate, TaskSnapshot>(errorHandler, logAgent,
        state => new TaskAggregate(state), task => task.CreateSnapshot(), state => state.UniqueId)
{
    /// <summary>
    /// The base fills this text's first placeholder with the id of an update whose task is not
    /// stored.
    /// </summary>
    protected override string NotFoundText => Texts.TaskNotFound;
}

/// <summary>
/// Task-manager snapshots are kept the same way, by UniqueId, and rebuilt into the aliased
/// TaskManager aggregate on every read.
/// </summary>
internal sealed class TaskManagerRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    : AggregateRepository<TaskManagerAggregate, TaskManagerSnapshot>(errorHandler, logAgent,
        state => new TaskManagerAggregate(state), manager => manager.CreateSnapshot(), state => state.UniqueId)
{
    protected override string NotFoundText => Texts.TaskManagerNotFound;
}

/// <summary>
/// Program snapshots are kept by UniqueId too; LoadAll over this repository gives the project's
/// programs.
/// </summary>
internal sealed class ProgramRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
    : AggregateRepository<Program, ProgramSnapshot>(errorHandler, logAgent,
        state => new Program(state), program => program.CreateSnapshot(), state => state.UniqueId)
{
    /// <summary>
    /// Fills the not-found text of an update whose program id is not stored.
    /// </summary>
    protected override string NotFoundText => Texts.ProgramNotFound;
}
