/*
 * Unlinks one program instance from a task as a single-step saga, then releases the caller through
 * its completion header. The step first registers a transactional handler for
 * AllProgramUnlinkedFromTask. It then sends UpdateTask to the task repository, which runs
 * UnlinkProgramFromTask on the aggregate and carries that handler along; success continues the
 * saga and failure goes to SagaFailure. When the event is raised, the handler removes the task it
 * names. Completion and failure both complete the header.
 */
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Task;
using OnlineMode.Application.Domain.Task.Commands;
using OnlineMode.Application.Domain.Events;
using OnlineMode.Application.Messages;
using OnlineMode.Application.Messages.TaskRepository;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;

namespace OnlineMode.Application.UnlinkProgramFromTaskSaga;

/// <summary>
/// Inputs for one unlink request: the task to update, the program instance name to remove from it,
/// and the header completed when the saga ends.
/// </summary>
internal readonly struct UnlinkProgramFromTaskContext
{
    internal Guid TaskComponentUId { get; }
    internal string ProgramInstanceName { get; }
    internal CompletionHeader Header { get; }
    
    public UnlinkProgramFromTaskContext(Guid taskComponentUId, string programInstanceName, CompletionHeader header)
    {
        TaskComponentUId = taskComponentUId;
        ProgramInstanceName = programInstanceName;
        Header = header;
    }
}

internal sealed class UnlinkProgramFromTaskService : Orchestrator
{
    private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
    private readonly IDomainHandlers _domainHandlers;
    private readonly UnlinkProgramFromTaskContext _context;

    public UnlinkProgramFromTaskService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        UnlinkProgramFromTaskContext context, IRepositoryAgent<TaskAggregate> taskRepository,
        IDomainHandlers domainHandlers) : base(errorHandler, logAgent)
    {
        _context = context;
        _taskRepository = taskRepository;
        _domainHandlers = domainHandlers;
        // The unlink is the saga's only step.
        AddPivotingStep("UnlinkProgram", UnlinkProgram);
    }

    private Task UnlinkProgram()
    {
        // Registration must come first because the handler it returns is the last argument of the
        // UpdateTask sent in the next step.
        return Task.CompletedTask
            .Then(()=> _domainHandlers.RegisterTransactionalHandler<AllProgramUnlinkedFromTask>(Handle()))
            .Then(handler =>
            {
                return _taskRepository.Send(new UpdateTask(_context.TaskComponentUId, (taskAggregate => 
                    taskAggregate
                        .AsTask()
                        .Then(task => 
                        {
                            task.Execute(new UnlinkProgramFromTask(_context.ProgramInstanceName));
                        })), 
                    _ => ContinueSaga(), SagaFailure, handler));
            });
    }

    /// <summary>
    /// Sends RemoveTask for the task id carried by the event. Both of RemoveTask's callbacks are
    /// no-ops, so nothing in this saga waits on or reacts to the removal's result.
    /// </summary>
    private Func<AllProgramUnlinkedFromTask, Task> Handle()
    {
        return @event =>
        {
            return _taskRepository.Send(new RemoveTask(@event.TaskComponentUId, _ => Task.CompletedTask, () => Task.CompletedTask));  
        };
    }

    protected override Task OnSagaCompleted()
    {
        return Task.CompletedTask.Then(() => _context.Header.Complete());
    }

    /// <summary>
    /// Failure completes the header exactly as success does, so the header alone does not tell the
    /// caller which outcome occurred.
    /// </summary>
    protected override Task OnSagaFailed()
    {
        return Task.CompletedTask.Then(() => _context.Header.Complete());
    }
}
