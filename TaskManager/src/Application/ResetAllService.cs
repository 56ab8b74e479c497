/*
 * Forgets the project (ResetCommand, before another project is created or opened): every task,
 * task manager and program, the saved states of the tasks, and the open tabs, which are told
 * that their task left.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.Application;

internal sealed class ResetAllService(
    IRepositoryAgent<TaskAggregate> tasks,
    IRepositoryAgent<TaskManagerAggregate> taskManagers,
    IRepositoryAgent<Program> programs,
    IEventStore eventStore,
    [InjectAgent(InjectingAgentType.TaskPresenterManager)] IAgent taskEditors,
    [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IAgent taskManagerEditors) : IResetAllService
{
    public async Task Handle(ResetAll command)
    {
        foreach (var task in await tasks.LoadAll())
            await eventStore.ForgetSaved(task.UniqueId);

        await tasks.Clear();
        await taskManagers.Clear();
        await programs.Clear();
        await taskEditors.Send(new DetachAllEditors());
        await taskManagerEditors.Send(new DetachAllEditors());
    }
}
