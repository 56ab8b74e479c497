/*
 * Renaming and removing. A task renamed in its tab raises ComponentNameChangedEvent (ProjectTree
 * renames its component), unless the project has another component of that name, as the project
 * tree's rename refuses it; a name the project gave is taken over quietly. A program renamed in the
 * project takes its task links along (as ProjectTree does with its own links), then the tasks are
 * verified. A removed task leaves its task manager, its saved state is forgotten and its tabs say
 * it left the project. A removed program's links stay and become invalid by verification, until
 * the project unlinks them or a program of that name comes back.
 */
using AgentModel;
using AgentModel.Implementations;
using FunctionalProgramming;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.Application;

internal sealed class RenameTaskService(IRepositoryAgent<TaskAggregate> tasks, TaskChanges changes, ProjectTreeClient projectTree) : IRenameTaskService
{
    public async Task<Result<Unit>> Handle(RenameTask command)
    {
        if (!command.IsFromProject)
        {
            var name = command.NewName.Trim();
            if ((await projectTree.Load()).Match(tree => tree.Nodes.Any(node =>
                    node.UniqueId != command.TaskUId && string.Equals(node.Name, name, StringComparison.OrdinalIgnoreCase)), () => false))
                return new InvalidOperationException(string.Format(Texts.NameAlreadyInUse, name));
            return await changes.Change(command.TaskUId, task => task.Rename(command.NewName));
        }

        var renamed = await tasks.Update(command.TaskUId, task =>
        {
            task.TakeNameFromProject(command.NewName);
            return Prelude.Ok();
        });
        await changes.RefreshEditors(command.TaskUId);
        return renamed.Events.Map(_ => Unit.Default);
    }
}

internal sealed class RenameProgramService(
    IRepositoryAgent<Program> programs,
    IRepositoryAgent<TaskAggregate> tasks,
    IVerifyTaskService verifyTask,
    TaskChanges changes) : IRenameProgramService
{
    public async Task<Result<Unit>> Handle(RenameProgram command)
    {
        if (await programs.Load(command.ProgramUId) is not { } program)
            return new InvalidOperationException(string.Format(Texts.ProgramNotFound, command.ProgramUId));

        var oldName = program.InstanceName;
        var renamed = await programs.Update(command.ProgramUId, p => p.Rename(command.NewInstanceName));
        if (renamed.Events.IsFailed)
            return renamed.Events.Error;

        foreach (var task in await tasks.LoadAll())
        {
            if (task.CreateSnapshot().IndexOfLink(oldName) < 0)
                continue;

            await changes.Change(task.UniqueId, t =>
            {
                t.RenameProgramLinks(oldName, command.NewInstanceName);
                return Prelude.Ok();
            });
            await verifyTask.Handle(new VerifyTask(task.UniqueId));
        }

        return Prelude.Ok();
    }
}

internal sealed class RemoveTaskService(
    IRepositoryAgent<TaskAggregate> tasks,
    IRepositoryAgent<TaskManagerAggregate> taskManagers,
    IEventStore eventStore,
    [InjectAgent(InjectingAgentType.TaskPresenterManager)] AgentModel.Contract.IAgent taskEditors,
    TaskChanges changes) : IRemoveTaskService
{
    public async Task<Result<Unit>> Handle(RemoveTask command)
    {
        if (await tasks.Load(command.TaskUId) is not { } task)
            return new InvalidOperationException(string.Format(Texts.TaskNotFound, command.TaskUId));

        var managerUId = task.CreateSnapshot().ManagerUId;
        if (await taskManagers.Load(managerUId) is not null)
            await taskManagers.Update(managerUId, manager => manager.RemoveTask(command.TaskUId));

        await tasks.Remove(command.TaskUId);
        await eventStore.ForgetSaved(command.TaskUId);
        await taskEditors.Send(new ComponentRemoved(command.TaskUId));
        await changes.RefreshEditors();
        return Prelude.Ok();
    }
}

internal sealed class RemoveProgramService(
    IRepositoryAgent<Program> programs,
    IRepositoryAgent<TaskAggregate> tasks,
    IVerifyTaskService verifyTask,
    TaskChanges changes) : IRemoveProgramService
{
    public async Task<Result<Unit>> Handle(RemoveProgram command)
    {
        if (await programs.Load(command.ProgramUId) is not { } program)
            return new InvalidOperationException(string.Format(Texts.ProgramNotFound, command.ProgramUId));

        await programs.Remove(command.ProgramUId);
        foreach (var task in await tasks.LoadAll())
            if (task.CreateSnapshot().IndexOfLink(program.InstanceName) >= 0)
                await verifyTask.Handle(new VerifyTask(task.UniqueId));

        await changes.RefreshEditors();
        return Prelude.Ok();
    }
}
