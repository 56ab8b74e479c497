/*
 * The job of rolling a task back to its saved state (the state last read from or written to its
 * file): the name and the program links change back with their events (ProjectTree follows), the
 * other settings quietly; then the task is verified. A task never saved has nothing to go back
 * to: the job fails.
 */
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Application;

internal sealed class RollbackTaskOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IEventStore eventStore,
    IVerifyTaskService verifyTask,
    TaskChanges changes) : IRollbackTaskOrchestratorFactory
{
    public IJob Create(RollbackTask command) =>
        new RollbackTaskOrchestrator(errorHandler, logAgent, eventStore, verifyTask, changes, command);
}

internal sealed class RollbackTaskOrchestrator : TaskManagerJob
{
    private readonly IEventStore _eventStore;
    private readonly IVerifyTaskService _verifyTask;
    private readonly TaskChanges _changes;
    private readonly RollbackTask _command;
    private TaskSnapshot? _saved;

    public RollbackTaskOrchestrator(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IEventStore eventStore,
        IVerifyTaskService verifyTask, TaskChanges changes, RollbackTask command) : base(errorHandler, logAgent)
    {
        _eventStore = eventStore;
        _verifyTask = verifyTask;
        _changes = changes;
        _command = command;

        AddReadOnlyStep(nameof(LoadSavedTask), LoadSavedTask);
        AddPivotingStep(nameof(RestoreTask), RestoreTask);
        AddRepeatableStep(nameof(VerifyRestoredTask), VerifyRestoredTask);
    }

    private async Task LoadSavedTask()
    {
        var saved = await _eventStore.LoadSaved(_command.TaskUId);
        if (!saved.IsSome)
        {
            await Fail(new InvalidOperationException(Texts.NothingSaved));
            return;
        }

        _saved = saved.Unwrap();
        await ContinueSaga();
    }

    private async Task RestoreTask()
    {
        var restored = await _changes.Change(_command.TaskUId, task => task.Restore(_saved!));
        if (restored.IsFailed)
            await Fail(restored.Error);
        else
            await ContinueSaga();
    }

    private async Task VerifyRestoredTask()
    {
        await _verifyTask.Handle(new VerifyTask(_command.TaskUId));
        await ContinueSaga();
    }
}
