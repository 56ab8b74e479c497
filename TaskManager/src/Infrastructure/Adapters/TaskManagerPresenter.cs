/*
 * The tab of the task manager (a TabDocument the IDE's dock shows through TaskManagerView). Its
 * Editor holds what the view shows and does; the tab's title is the task manager's name. The task
 * manager presenter manager shows it the state from any thread; the tab changes on the UI thread.
 * Selecting the tab takes the project's changes over again; closing it detaches it.
 */
using AgentModel.Contract;
using EditorModule.MessageSystem;
using TaskManager.Application;

namespace TaskManager.Infrastructure.Adapters;

public sealed class TaskManagerPresenter : TabDocument, ITaskManagerEditor
{
    private readonly IOpenTaskManagerService _openTaskManager;

    public TaskManagerPresenter(IOpenTaskManagerService openTaskManager, IBuildTaskService buildTask, IAgent<Exception> errorHandler)
    {
        _openTaskManager = openTaskManager;
        Title = Texts.TaskManagerTitle;
        Editor = new TaskManagerContext(this, buildTask, errorHandler);
    }

    public TaskManagerContext Editor { get; }

    /// <summary>
    /// Shows the task manager of the component: the project is taken over, then the task manager
    /// presenter manager shows it here.
    /// </summary>
    public Task Open(Guid componentUId)
    {
        ComponentUId = componentUId;
        return Editor.Run(() => _openTaskManager.Handle(new OpenTaskManagerInEditor(componentUId, this)));
    }

    public void Show(TaskManagerEditorState state) => TaskPresenter.OnUi(() =>
    {
        if (!string.IsNullOrEmpty(state.Name))
            Title = state.Name;
        Editor.Show(state);
    });

    /// <summary>
    /// Shows a status line (the outcome of what the tab did).
    /// </summary>
    public void ShowStatus(string status) => TaskPresenter.OnUi(() => Editor.Status = status);

    public override void OnSelected()
    {
        base.OnSelected();
        if (Editor.IsShown)
            _ = Open(ComponentUId);
    }

    public override bool OnClose()
    {
        _ = _openTaskManager.Handle(new CloseTaskManagerEditor(ComponentUId, this));
        return base.OnClose();
    }
}
