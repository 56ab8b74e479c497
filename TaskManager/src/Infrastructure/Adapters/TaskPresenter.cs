/*
 * The tab of one task (a TabDocument the IDE's dock shows through TaskView). Its Editor holds
 * what the view shows and does; the tab's title is the task's name and IsModified tells the IDE it
 * has changes not saved in the task's file. The task presenter manager shows it the task from any
 * thread; the tab changes on the UI thread. Save (called by the IDE before the project is saved,
 * and by the tab's Save button) writes the task's file. Selecting the tab takes the project's
 * changes over again; closing it detaches it.
 */
using AgentModel.Contract;
using Avalonia.Threading;
using EditorModule.MessageSystem;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Adapters;

public sealed class TaskPresenter : TabDocument, ITaskEditor
{
    private readonly IOpenTaskInEditorService _openTask;

    public TaskPresenter(
        IOpenTaskInEditorService openTask,
        IRenameTaskService renameTask,
        IChangeTaskParameterService changeTaskParameter,
        ILinkProgramsToTaskService linkPrograms,
        IUnlinkProgramFromTaskService unlinkProgram,
        ISaveTaskService saveTask,
        IVerifyTaskService verifyTask,
        IRollbackTaskOrchestratorFactory rollbackTask,
        IAgent<Exception> errorHandler)
    {
        _openTask = openTask;
        Title = Texts.Loading;
        Editor = new TaskContext(this, renameTask, changeTaskParameter, linkPrograms, unlinkProgram, saveTask, verifyTask, rollbackTask, errorHandler);
    }

    public TaskContext Editor { get; }

    /// <summary>
    /// Shows the task of the component: the project is taken over, then the task presenter
    /// manager shows it here.
    /// </summary>
    public Task Open(Guid componentUId)
    {
        ComponentUId = componentUId;
        return Editor.Run(() => _openTask.Handle(new OpenTaskInEditor(componentUId, this)));
    }

    public void Show(TaskEditorState state) => OnUi(() =>
    {
        Title = state.Task.Name;
        IsModified = state.IsModified;
        Editor.Show(state);
    });

    public void ShowRemoved() => OnUi(() =>
    {
        IsModified = false;
        Editor.ShowRemoved();
    });

    /// <summary>
    /// Shows a status line (the outcome of what the tab did).
    /// </summary>
    public void ShowStatus(string status) => OnUi(() => Editor.Status = status);

    public override Task Save() => Editor.Save();

    public override void OnSelected()
    {
        base.OnSelected();
        if (Editor.IsShown)
            _ = Open(ComponentUId);
    }

    public override bool OnClose()
    {
        _ = _openTask.Handle(new CloseTaskEditor(ComponentUId, this));
        return base.OnClose();
    }

    internal static void OnUi(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
            action();
        else
            Dispatcher.UIThread.Post(action);
    }
}
