/*
 * A task's file. Opening reads the task's settings from its file (the task serializer); the name
 * is the one the project gives, the state read is kept as the saved state (rollback returns to
 * it); without a file the task starts with default settings and no saved state. Saving verifies
 * the task, writes its settings to its file and keeps them as the saved state.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages;

namespace TaskManager.Application;

internal sealed class OpenTaskFromFileService(
    IRepositoryAgent<TaskAggregate> tasks,
    IEventStore eventStore,
    [InjectAgent(InjectingAgentType.TaskSerializer)] IReplyAgent serializer) : IOpenTaskFromFileService
{
    public async Task<Result<Unit>> Handle(OpenTaskFromFile command)
    {
        var read = await serializer.Ask<Result<Option<TaskSnapshot>>>(new ReadTaskFile(command.FileName));
        if (read.IsFailed)
            return read.Error;

        var task = new TaskSnapshot { UniqueId = command.TaskUId, Name = command.TaskName };
        await read.Value.Match<Task>(
            async saved =>
            {
                saved = saved with { UniqueId = command.TaskUId, ManagerUId = command.ManagerUId, FileName = command.FileName };
                task = saved with { Name = command.TaskName };
                await eventStore.KeepSaved(saved);
            },
            () => eventStore.ForgetSaved(command.TaskUId));

        await tasks.Store(task with { ManagerUId = command.ManagerUId, FileName = command.FileName });
        return Prelude.Ok();
    }
}

internal sealed class SaveTaskService(
    IRepositoryAgent<TaskAggregate> tasks,
    IEventStore eventStore,
    IVerifyTaskService verifyTask,
    [InjectAgent(InjectingAgentType.TaskSerializer)] IReplyAgent serializer,
    TaskChanges changes) : ISaveTaskService
{
    public async Task<Result<Unit>> Handle(SaveTask command)
    {
        await verifyTask.Handle(new VerifyTask(command.TaskUId));
        if (await tasks.Load(command.TaskUId) is not { } aggregate)
            return new InvalidOperationException(string.Format(Texts.TaskNotFound, command.TaskUId));

        var task = aggregate.CreateSnapshot();
        if (string.IsNullOrEmpty(task.FileName))
            return new InvalidOperationException(string.Format(Texts.NoTaskFile, task.Name));

        var done = new TaskCompletionSource<Result<Unit>>(TaskCreationOptions.RunContinuationsAsynchronously);
        await serializer.Send(new WriteTaskFile(task, written =>
        {
            done.TrySetResult(written);
            return Task.CompletedTask;
        }));
        var result = await done.Task;
        if (result.IsOk)
            await eventStore.KeepSaved(task);

        await changes.RefreshEditors(command.TaskUId);
        return result;
    }
}
