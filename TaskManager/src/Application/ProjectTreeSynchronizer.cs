/*
 * Takes the project's task managers, tasks and programs over from ProjectTree (the answer to
 * LoadProjectTreeQuery), which is where they are added, renamed and removed: programs new to the
 * plug-in are added, renamed ones renamed (the task links follow), gone ones removed; task
 * managers are added or take their project name; new tasks are added to their task manager (read
 * from their file: the one ProjectTree names, else "<project folder>/<task id>.task"), renamed
 * ones take the project's name, gone ones are removed, and every task takes the program links the
 * project holds for it (a task that could not be added is left out). Then every task is verified
 * (links to missing programs become invalid) and the open tabs show the result. One
 * synchronization at a time; a step that fails is logged and the others go on. Fails only when no
 * project answered.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Messages.Responses;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.Application;

internal sealed class ProjectTreeSynchronizer(
    ProjectTreeClient projectTree,
    IRepositoryAgent<Program> programs,
    IRepositoryAgent<TaskManagerAggregate> taskManagers,
    IRepositoryAgent<TaskAggregate> tasks,
    IAddNewProgramServiceFactory addNewProgram,
    IRenameProgramService renameProgram,
    IRemoveProgramService removeProgram,
    IAddNewTaskManagerService addNewTaskManager,
    IAddTaskToManagerServiceFactory addTaskToManager,
    IRenameTaskService renameTask,
    IRemoveTaskService removeTask,
    ILinkProgramsToTaskService linkPrograms,
    IVerifyTaskService verifyTask,
    TaskChanges changes,
    IAgent<LogMessage> logAgent)
{
    public const string ProgramNodeKind = "Program";
    public const string TaskManagerNodeKind = "TaskManager";
    public const string TaskNodeKind = "Task";

    /// <summary>
    /// Shared by every synchronizer of the plug-in (each open service holds one), so the project
    /// is taken over once at a time.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    public async Task<Result<Unit>> Sync()
    {
        await Gate.WaitAsync();
        try
        {
            var tree = await projectTree.Load();
            if (!tree.IsSome)
                return new InvalidOperationException(Texts.NoProjectOpen);

            await TakeOver(tree.Unwrap());
            return Prelude.Ok();
        }
        finally
        {
            Gate.Release();
        }
    }

    private async Task TakeOver(ProjectTreeResponse tree)
    {
        var folder = Path.GetDirectoryName(tree.ProjectFileName) ?? string.Empty;
        var programNodes = NodesOf(tree, ProgramNodeKind);
        var taskNodes = NodesOf(tree, TaskNodeKind);

        var knownPrograms = (await programs.LoadAll()).ToDictionary(program => program.UniqueId);
        foreach (var node in programNodes)
        {
            if (!knownPrograms.TryGetValue(node.UniqueId, out var program))
                await Log(await addNewProgram.Create(new AddNewProgram(node.UniqueId, node.Name)).Run());
            else if (program.InstanceName != node.Name)
                await Log(await renameProgram.Handle(new RenameProgram(node.UniqueId, node.Name)));
        }
        foreach (var program in knownPrograms.Values.Where(program => programNodes.All(node => node.UniqueId != program.UniqueId)))
            await Log(await removeProgram.Handle(new RemoveProgram(program.UniqueId)));

        var knownTaskManagers = (await taskManagers.LoadAll()).Select(manager => manager.UniqueId).ToHashSet();
        foreach (var node in NodesOf(tree, TaskManagerNodeKind))
        {
            if (!knownTaskManagers.Contains(node.UniqueId))
                await Log(await addNewTaskManager.Handle(new AddNewTaskManager(node.UniqueId, node.Name)));
            else
                await Log((await taskManagers.Update(node.UniqueId, manager => manager.TakeNameFromProject(node.Name))).Events.Map(_ => Unit.Default));
        }

        var knownTasks = (await tasks.LoadAll()).ToDictionary(task => task.UniqueId);
        foreach (var node in taskNodes)
        {
            if (!knownTasks.TryGetValue(node.UniqueId, out var task))
            {
                var fileName = node.FileNames.IsDefaultOrEmpty
                    ? Path.Combine(folder, node.UniqueId + Constants.TaskFileExtension)
                    : node.FileNames[0];
                var added = await addTaskToManager.Create(new AddTaskToManager(node.UniqueId, node.Name, node.ParentUId, fileName)).Run();
                await Log(added);
                if (added.IsFailed)
                    continue;
            }
            else if (task.Name != node.Name)
                await Log(await renameTask.Handle(new RenameTask(node.UniqueId, node.Name) { IsFromProject = true }));

            await Log(await linkPrograms.Handle(new TakeProjectLinks(node.UniqueId, node.ProgramLinks.IsDefault ? [] : node.ProgramLinks)));
        }
        foreach (var task in knownTasks.Values.Where(task => taskNodes.All(node => node.UniqueId != task.UniqueId)))
            await Log(await removeTask.Handle(new RemoveTask(task.UniqueId)));

        foreach (var task in await tasks.LoadAll())
            await Log((await verifyTask.Handle(new VerifyTask(task.UniqueId))).Map(_ => Unit.Default));

        await changes.RefreshEditors();
    }

    private static ImmutableArray<ProjectTreeNode> NodesOf(ProjectTreeResponse tree, string kind) =>
        [.. tree.Nodes.Where(node => string.Equals(node.Kind, kind, StringComparison.OrdinalIgnoreCase))];

    private Task Log(Result<Unit> result) =>
        result.IsFailed ? logAgent.Send(new LogError(result.Error)) : Task.CompletedTask;
}
