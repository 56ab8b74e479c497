/*
 * Renames one task as a single-step saga. The step sends UpdateTask for the task's id, and its
 * callback runs a Rename command with the new name on the aggregate. Success continues the saga,
 * failure goes to SagaFailure, and both outcomes complete the caller's header.
 */
using OnlineMode.Application.Domain.Task;
using OnlineMode.Application.Domain.Task.Commands;
using OnlineMode.Application.Messages.TaskRepository;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;

namespace OnlineMode.Application.RenameTaskSaga;

/// <summary>
/// Inputs for one rename: the task to change, its new name, and the header completed when the saga
/// ends.
/// </summary>
internal readonly struct RenameTaskContext
{
    internal Guid TaskComponentUId { get; }
    internal string NewName { get; }
    internal CompletionHeader Header { get; }

    internal RenameTaskContext(Guid taskComponentUId, string newName, CompletionHeader header)
    {
        TaskComponentUId = taskComponentUId;
        NewName = newName;
        Header = header;
    }
}

internal sealed class RenameTaskService : Orchestrator
{
    private readonly RenameTaskContext _context;
    private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
    
    public RenameTaskService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<TaskAggregate> taskRepository, RenameTaskContext context) 
        : base(errorHandler, logAgent)
    {
        _taskRepository = taskRepository;
        _context = context;
        AddPivotingStep("RenameTask", RenameTask);
    }

    private Task RenameTask()
    {
        // The last UpdateTask argument is null here, so unlike the unlink saga, no domain handler
        // accompanies this update.
        return _taskRepository.Send(new UpdateTask(_context.TaskComponentUId,task =>
            {
                return Task.CompletedTask.Then(() =>
                {
                    task.Execute(new Rename(_context.NewName));
                });
            }, 
            _ => ContinueSaga(), SagaFailure, null));
    }

    protected override Task OnSagaCompleted()
    {
        return Task.CompletedTask.Then(() => _context.Header.Complete());
    }

    protected override Task OnSagaFailed()
    {
        return Task.CompletedTask.Then(() => _context.Header.Complete());
    }
}
