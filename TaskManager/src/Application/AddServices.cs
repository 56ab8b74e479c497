/*
 * Adding to the plug-in what the project added. A task manager (a name, no tasks yet) and a task
 * (its default settings, to be saved in its file; no saved state yet, so its tab shows it
 * modified) are stored when the plug-in does not hold them; adding one twice changes nothing. A
 * program is a job (AddNewProgramServiceFactory): the program is stored, then the tasks that link
 * its instance name are verified, so their links to it become valid.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using TaskManager.Application.Domain;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.Application;

internal sealed class AddNewTaskManagerService(IRepositoryAgent<TaskManagerAggregate> taskManagers) : IAddNewTaskManagerService
{
    public async Task<Result<Unit>> Handle(AddNewTaskManager command)
    {
        if (await taskManagers.Load(command.UniqueId) is null)
            await taskManagers.Store(new TaskManagerSnapshot { UniqueId = command.UniqueId, Name = command.Name });
        return Prelude.Ok();
    }
}

internal sealed class AddNewTaskService(IRepositoryAgent<TaskAggregate> tasks, IEventStore eventStore) : IAddNewTaskService
{
    public async Task<Result<Unit>> Handle(AddNewTask command)
    {
        if (await tasks.Load(command.UniqueId) is not null)
            return Prelude.Ok();

        await eventStore.ForgetSaved(command.UniqueId);
        await tasks.Store(new TaskSnapshot
        {
            UniqueId = command.UniqueId,
            Name = command.Name,
            ManagerUId = command.ManagerUId,
            FileName = command.FileName
        });
        return Prelude.Ok();
    }
}

internal sealed class AddNewProgramServiceFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Program> programs,
    IRepositoryAgent<TaskAggregate> tasks,
    IVerifyTaskService verifyTask) : IAddNewProgramServiceFactory
{
    public IJob Create(AddNewProgram command) =>
        new AddNewProgramJob(errorHandler, logAgent, programs, tasks, verifyTask, command);
}

internal sealed class AddNewProgramJob : TaskManagerJob
{
    private readonly IRepositoryAgent<Program> _programs;
    private readonly IRepositoryAgent<TaskAggregate> _tasks;
    private readonly IVerifyTaskService _verifyTask;
    private readonly AddNewProgram _command;

    public AddNewProgramJob(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Program> programs,
        IRepositoryAgent<TaskAggregate> tasks, IVerifyTaskService verifyTask, AddNewProgram command) : base(errorHandler, logAgent)
    {
        _programs = programs;
        _tasks = tasks;
        _verifyTask = verifyTask;
        _command = command;

        AddPivotingStep(nameof(StoreProgram), StoreProgram);
        AddRepeatableStep(nameof(VerifyLinkingTasks), VerifyLinkingTasks);
    }

    private async Task StoreProgram()
    {
        await _programs.Store(new ProgramSnapshot { UniqueId = _command.UniqueId, InstanceName = _command.InstanceName });
        await ContinueSaga();
    }

    private async Task VerifyLinkingTasks()
    {
        foreach (var task in await _tasks.LoadAll())
            if (task.CreateSnapshot().IndexOfLink(_command.InstanceName) >= 0)
                await _verifyTask.Handle(new VerifyTask(task.UniqueId));
        await ContinueSaga();
    }
}
