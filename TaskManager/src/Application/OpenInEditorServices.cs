/*
 * The jobs of opening a tab. The task manager or task of the tab is taken over from the project
 * first (ProjectTreeSynchronizer: tasks, programs and links as ProjectTree holds them), then the
 * tab is handed to its presenter manager, which shows it the state from now on. A task manager
 * the project does not name (no project answered) is still made, so its tab shows it empty.
 * Closing a tab hands it back.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using TaskManager.Application.Messages;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.Application;

internal sealed class OpenTaskManagerInEditorService(
    ProjectTreeSynchronizer synchronizer,
    IRepositoryAgent<TaskManagerAggregate> taskManagers,
    IAddNewTaskManagerService addNewTaskManager,
    [InjectAgent(InjectingAgentType.TaskManagerPresenterManager)] IAgent editors) : IOpenTaskManagerService
{
    public async Task<Result<Unit>> Handle(OpenTaskManagerInEditor command)
    {
        var synced = await synchronizer.Sync();
        if (await taskManagers.Load(command.ComponentUId) is null)
            await addNewTaskManager.Handle(new AddNewTaskManager(command.ComponentUId, Texts.TaskManagerTitle));

        await editors.Send(new AttachEditor(command.ComponentUId, command.Editor));
        return synced;
    }

    public Task Handle(CloseTaskManagerEditor command) =>
        editors.Send(new DetachEditor(command.ComponentUId, command.Editor));
}

internal sealed class OpenTaskInEditorService(
    ProjectTreeSynchronizer synchronizer,
    [InjectAgent(InjectingAgentType.TaskPresenterManager)] IAgent editors) : IOpenTaskInEditorService
{
    public async Task<Result<Unit>> Handle(OpenTaskInEditor command)
    {
        var synced = await synchronizer.Sync();
        await editors.Send(new AttachEditor(command.ComponentUId, command.Editor));
        return synced;
    }

    public Task Handle(CloseTaskEditor command) =>
        editors.Send(new DetachEditor(command.ComponentUId, command.Editor));
}
