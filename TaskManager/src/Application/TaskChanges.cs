/*
 * How the services change a task: the change runs in the task repository; when it succeeds the
 * editor events of what it recorded are raised and the tabs of the task and of the task manager
 * show the new state. A refused change hands back its reason and changes nothing.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages;

namespace TaskManager.Application;

public sealed class TaskChanges(
    IRepositoryAgent<TaskAggregate> tasks,
    EditorEventPublisher publisher,
    [InjectAgent(InjectingAgentType.TaskPresenterManager)] IAgent taskEditors,
    [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IAgent taskManagerEditors)
{
    public async Task<Result<Unit>> Change(Guid taskUId, Func<TaskAggregate, Result<Unit>> change)
    {
        var result = await tasks.Update(taskUId, change);
        if (result.Events.IsFailed)
            return result.Events.Error;

        await publisher.Publish(result.Events.Value);
        await RefreshEditors(taskUId);
        return Prelude.Ok();
    }

    /// <summary>
    /// The tabs of the task (of every task when null) and the task-manager tabs show the current
    /// state.
    /// </summary>
    public async Task RefreshEditors(Guid? taskUId = null)
    {
        await taskEditors.Send(new RefreshEditors(taskUId));
        await taskManagerEditors.Send(new RefreshEditors());
    }
}
