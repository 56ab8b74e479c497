/*
 * The jobs of the plug-in, each a service with the message it handles. Open: show the task
 * manager or a task in a tab (after taking over the project's tasks and programs from
 * ProjectTree), and forget a closed tab. Add: a task manager, a task, a program, a task into its
 * manager (a saga). Links: link programs to a task, unlink one, take the project's links, move a
 * link; change a task parameter. Rename and remove tasks and programs. Files: open a task from its
 * file, save it (verified first). Verify a task, build the tasks of a task manager (verify them
 * all), roll a task back to its saved state (a saga), reset everything. The results are failures
 * when a change is refused; the reason is the failure's message.
 */
using System.Collections.Immutable;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Application;

/// <summary>
/// A job made by a factory for one command: Run starts it and ends with its outcome.
/// </summary>
public interface IJob
{
    Task<Result<Unit>> Run();
}

public sealed record OpenTaskManagerInEditor(Guid ComponentUId, ITaskManagerEditor Editor);

public sealed record CloseTaskManagerEditor(Guid ComponentUId, ITaskManagerEditor Editor);

public sealed record OpenTaskInEditor(Guid ComponentUId, ITaskEditor Editor);

public sealed record CloseTaskEditor(Guid ComponentUId, ITaskEditor Editor);

public sealed record AddNewTaskManager(Guid UniqueId, string Name);

public sealed record AddNewTask(Guid UniqueId, string Name, Guid ManagerUId, string FileName);

public sealed record AddNewProgram(Guid UniqueId, string InstanceName);

public sealed record AddTaskToManager(Guid TaskUId, string TaskName, Guid ManagerUId, string FileName);

public sealed record LinkProgramsToTask(Guid TaskUId, ImmutableArray<string> ProgramNames, ImmutableArray<int> ExecutionOrders);

/// <summary>
/// The links the project holds for the task; taken over without events.
/// </summary>
public sealed record TakeProjectLinks(Guid TaskUId, ImmutableArray<string> ProgramLinks);

public sealed record UnlinkProgramFromTask(Guid TaskUId, string ProgramName);

public sealed record ChangeTaskParameter(Guid TaskUId, TaskParameter Parameter, string Value);

public sealed record ChangeProgramLinkOrder(Guid TaskUId, string ProgramName, int NewOrder);

/// <summary>
/// IsFromProject: the project renamed the task already, so no event is raised.
/// </summary>
public sealed record RenameTask(Guid TaskUId, string NewName)
{
    public bool IsFromProject { get; init; }
}

public sealed record RenameProgram(Guid ProgramUId, string NewInstanceName);

public sealed record RemoveTask(Guid TaskUId);

public sealed record RemoveProgram(Guid ProgramUId);

public sealed record OpenTaskFromFile(Guid TaskUId, string TaskName, Guid ManagerUId, string FileName);

public sealed record SaveTask(Guid TaskUId);

public sealed record VerifyTask(Guid TaskUId);

public sealed record BuildTask(Guid ManagerUId);

public sealed record RollbackTask(Guid TaskUId);

public sealed record ResetAll;

public interface IOpenTaskManagerService
{
    Task<Result<Unit>> Handle(OpenTaskManagerInEditor command);

    Task Handle(CloseTaskManagerEditor command);
}

public interface IOpenTaskInEditorService
{
    Task<Result<Unit>> Handle(OpenTaskInEditor command);

    Task Handle(CloseTaskEditor command);
}

public interface IAddNewTaskManagerService
{
    Task<Result<Unit>> Handle(AddNewTaskManager command);
}

public interface IAddNewTaskService
{
    Task<Result<Unit>> Handle(AddNewTask command);
}

public interface IAddNewProgramServiceFactory
{
    IJob Create(AddNewProgram command);
}

public interface IAddTaskToManagerServiceFactory
{
    IJob Create(AddTaskToManager command);
}

public interface ILinkProgramsToTaskService
{
    Task<Result<Unit>> Handle(LinkProgramsToTask command);

    Task<Result<Unit>> Handle(TakeProjectLinks command);
}

public interface IUnlinkProgramFromTaskService
{
    Task<Result<Unit>> Handle(UnlinkProgramFromTask command);
}

public interface IChangeTaskParameterService
{
    Task<Result<Unit>> Handle(ChangeTaskParameter command);

    Task<Result<Unit>> Handle(ChangeProgramLinkOrder command);
}

public interface IRenameTaskService
{
    Task<Result<Unit>> Handle(RenameTask command);
}

public interface IRenameProgramService
{
    Task<Result<Unit>> Handle(RenameProgram command);
}

public interface IRemoveTaskService
{
    Task<Result<Unit>> Handle(RemoveTask command);
}

public interface IRemoveProgramService
{
    Task<Result<Unit>> Handle(RemoveProgram command);
}

public interface IOpenTaskFromFileService
{
    Task<Result<Unit>> Handle(OpenTaskFromFile command);
}

public interface ISaveTaskService
{
    Task<Result<Unit>> Handle(SaveTask command);
}

public interface IVerifyTaskService
{
    /// <summary>
    /// The problems of the task (empty: none).
    /// </summary>
    Task<Result<ImmutableArray<string>>> Handle(VerifyTask command);
}

public interface IBuildTaskService
{
    /// <summary>
    /// The problems of the task manager's tasks (empty: the tasks can be built).
    /// </summary>
    Task<Result<ImmutableArray<string>>> Handle(BuildTask command);
}

public interface IRollbackTaskOrchestratorFactory
{
    IJob Create(RollbackTask command);
}

public interface IResetAllService
{
    Task Handle(ResetAll command);
}
