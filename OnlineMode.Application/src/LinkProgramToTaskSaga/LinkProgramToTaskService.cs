/*
 * Saga that links a program instance to a task, creating the task when none with that name exists.
 * The constructor registers only a read-only step that loads the task by name. Depending on the
 * result, that step adds either a pivoting link step or a pivoting create step, then continues the
 * saga. Both pivoting steps continue on repository success and call SagaFailure otherwise. The
 * context header is completed in either outcome.
 */
using System;
using System.Threading.Tasks;
using FunctionalProgramming;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using OnlineMode.Application.Domain.Task;
using OnlineMode.Application.Domain.Task.Commands;
using OnlineMode.Application.Messages.TaskRepository;

namespace OnlineMode.Application.LinkProgramToTaskSaga
{
    internal sealed class LinkProgramToTaskService : Orchestrator 
    {
        private readonly IRepositoryAgent<TaskAggregate> _taskRepository;

        private readonly LinkToProgramContext _context;
        
        public LinkProgramToTaskService(IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IRepositoryAgent<TaskAggregate> taskRepository,
            LinkToProgramContext context)
            : base(errorHandler, logAgent)
        {
            _taskRepository = taskRepository;
            _context = context;
            AddReadOnlyStep("CheckExistenceTask", CheckExistenceTask);
        }

        private Task CheckExistenceTask()
        {
            // Example: if the load returns a task, LinkProgramToTask is the step added; if it
            // returns none, CreateNewTask is added instead, and the new aggregate already lists
            // the program, so no separate link is needed.
            return _taskRepository.Ask<Option<TaskAggregate>>(new LoadTaskByName(_context.TaskName))
                .Match(_ => AddPivotingStep("LinkProgramToTask", LinkProgramToTask),
                        () => AddPivotingStep("CreateNewTask", CreateNewTask))
                .Then(ContinueSaga);
        }

        private Task LinkProgramToTask()
        {
            return _taskRepository.Send(
                new UpdateTask(_context.TaskComponentUId, 
                    taskAggregate => taskAggregate.AsTask()
                        .Then((TaskAggregate task) => task
                            .Execute(new LinkProgramToTask(_context.ProgramInstanceName))
                        ), _ => ContinueSaga(), SagaFailure));
        }

        private Task CreateNewTask() =>
            _taskRepository.Send(new CreateTask(new TaskAggregate(_context.TaskComponentUId,
                    _context.TaskName, [_context.ProgramInstanceName]), _ => ContinueSaga(),
                        SagaFailure));

        protected override Task OnSagaCompleted() => Task.CompletedTask.Then(() => _context.Header.Complete());

        protected override Task OnSagaFailed() => Task.CompletedTask.Then(() => _context.Header.Complete());
    }
}
