/*
 * The job of adding a task of the project to its task manager: the task manager must be known;
 * the task is opened from its file (or made with default settings when the file does not exist
 * yet), then added to the task manager (the pivot; a refusal undoes the opened task), and the tabs
 * show the task manager with it.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using TaskManager.Application.Domain.Task;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.Application.AddTaskToManagerSaga;

internal sealed class AddTaskToManagerServiceFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<TaskManagerAggregate> taskManagers,
    IRepositoryAgent<TaskAggregate> tasks,
    IEventStore eventStore,
    IOpenTaskFromFileService openTaskFromFile,
    TaskChanges changes) : IAddTaskToManagerServiceFactory
{
    public IJob Create(AddTaskToManager command) =>
        new AddTaskToManagerOrchestrator(errorHandler, logAgent, taskManagers, tasks, eventStore, openTaskFromFile, changes, command);
}

internal sealed class AddTaskToManagerOrchestrator : TaskManagerJob
{
    private readonly IRepositoryAgent<TaskManagerAggregate> _taskManagers;
    private readonly IRepositoryAgent<TaskAggregate> _tasks;
    private readonly IEventStore _eventStore;
    private readonly IOpenTaskFromFileService _openTaskFromFile;
    private readonly TaskChanges _changes;
    private readonly AddTaskToManager _command;

    public AddTaskToManagerOrchestrator(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<TaskManagerAggregate> taskManagers, IRepositoryAgent<TaskAggregate> tasks, IEventStore eventStore,
        IOpenTaskFromFileService openTaskFromFile, TaskChanges changes, AddTaskToManager command) : base(errorHandler, logAgent)
    {
        _taskManagers = taskManagers;
        _tasks = tasks;
        _eventStore = eventStore;
        _openTaskFromFile = openTaskFromFile;
        _changes = changes;
        _command = command;

        AddReadOnlyStep(nameof(FindTaskManager), FindTaskManager);
        AddCompensableStep(nameof(OpenTask), OpenTask, ForgetTask);
        AddPivotingStep(nameof(AddToTaskManager), AddToTaskManager);
        AddRepeatableStep(nameof(ShowTaskManager), ShowTaskManager);
    }

    private async Task FindTaskManager()
    {
        if (await _taskManagers.Load(_command.ManagerUId) is null)
            await Fail(new InvalidOperationException(string.Format(Texts.TaskManagerNotFound, _command.ManagerUId)));
        else
            await ContinueSaga();
    }

    private async Task OpenTask()
    {
        var opened = await _openTaskFromFile.Handle(new OpenTaskFromFile(_command.TaskUId, _command.TaskName, _command.ManagerUId, _command.FileName));
        if (opened.IsFailed)
            await Fail(opened.Error);
        else
            await ContinueSaga();
    }

    private async Task ForgetTask()
    {
        await _tasks.Remove(_command.TaskUId);
        await _eventStore.ForgetSaved(_command.TaskUId);
        await CompensateSaga();
    }

    private async Task AddToTaskManager()
    {
        var added = await _taskManagers.Update(_command.ManagerUId, manager => manager.AddTask(_command.TaskUId));
        if (added.Events.IsFailed)
            await Compensate(added.Events.Error);
        else
            await ContinueSaga();
    }

    private async Task ShowTaskManager()
    {
        await _changes.RefreshEditors(_command.TaskUId);
        await ContinueSaga();
    }
}
