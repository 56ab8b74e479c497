/*
 * Keeps the open task-manager tabs by task manager and shows them its current state: its name, its
 * tasks in order and the project's program instance names. A tab is shown the state when it is
 * attached and whenever a task or program changes (RefreshEditors). Closed tabs are detached; a
 * reset detaches all.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using TaskManager.Application;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages;
using TaskManagerAggregate = TaskManager.Application.Domain.TaskManager;

namespace TaskManager.Infrastructure.Adapters.PresenterManagers;

internal sealed class TaskManagerPresenterManager : BaseReplyAgent
{
    /// <summary>
    /// Tabs listed by task-manager id; an id stays only while it has at least one tab, since
    /// detaching the last tab removes the entry.
    /// </summary>
    private readonly Dictionary<Guid, List<ITaskManagerEditor>> _editors = new();
    private readonly IRepositoryAgent<TaskManagerAggregate> _taskManagers;
    private readonly IRepositoryAgent<TaskAggregate> _tasks;
    private readonly IRepositoryAgent<Program> _programs;

    public TaskManagerPresenterManager(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IRepositoryAgent<TaskManagerAggregate> taskManagers, IRepositoryAgent<TaskAggregate> tasks, IRepositoryAgent<Program> programs)
        : base(errorHandler, logAgent)
    {
        _taskManagers = taskManagers;
        _tasks = tasks;
        _programs = programs;

        RegisterHandler<AttachEditor>(Handle);
        RegisterHandler<DetachEditor>(Handle);
        RegisterHandler<RefreshEditors>(Handle);
        RegisterHandler<DetachAllEditors>(_ => _editors.Clear());
    }

    private Task Handle(AttachEditor c)
    {
        // An editor that is not a task-manager tab leaves this manager unchanged.
        if (c.Editor is not ITaskManagerEditor editor)
            return Task.CompletedTask;

        if (!_editors.TryGetValue(c.ComponentUId, out var editors))
            _editors[c.ComponentUId] = editors = [];
        // A tab attached twice is listed once, so each refresh shows it a state only once.
        if (!editors.Contains(editor))
            editors.Add(editor);

        // Only the newly attached tab is shown the state; the manager's other tabs keep what they
        // show.
        return Show(c.ComponentUId, [editor]);
    }

    private void Handle(DetachEditor c)
    {
        if (c.Editor is ITaskManagerEditor editor && _editors.TryGetValue(c.ComponentUId, out var editors))
        {
            editors.Remove(editor);
            if (editors.Count == 0)
                _editors.Remove(c.ComponentUId);
        }
    }

    private async Task Handle(RefreshEditors c)
    {
        // A null ComponentUId refreshes every manager's tabs. ToList takes the matching entries
        // before the first await, so the loop runs over a fixed list.
        foreach (var (managerUId, editors) in _editors.Where(pair => c.ComponentUId is null || pair.Key == c.ComponentUId).ToList())
            await Show(managerUId, editors);
    }

    private async Task Show(Guid managerUId, IReadOnlyList<ITaskManagerEditor> editors)
    {
        // For an unknown task manager nothing is shown, and its tabs keep their last state.
        if (await _taskManagers.Load(managerUId) is not { } aggregate)
            return;

        var manager = aggregate.CreateSnapshot();
        var tasks = ImmutableArray.CreateBuilder<TaskSnapshot>();
        // Tasks keep the manager's TaskUIds order, and an id with no stored task is skipped: ids
        // a, b, c with b missing show a then c.
        foreach (var taskUId in manager.TaskUIds)
            if (await _tasks.Load(taskUId) is { } task)
                tasks.Add(task.CreateSnapshot());

        // Names are sorted ignoring case, so "beta" and "Alpha" show as "Alpha", "beta".
        var programs = (await _programs.LoadAll()).Select(program => program.InstanceName)
            .Order(StringComparer.OrdinalIgnoreCase).ToImmutableArray();
        // One state is built and shown to each given tab.
        var state = new TaskManagerEditorState(manager.Name, tasks.ToImmutable(), programs);
        foreach (var editor in editors)
            editor.Show(state);
    }
}
