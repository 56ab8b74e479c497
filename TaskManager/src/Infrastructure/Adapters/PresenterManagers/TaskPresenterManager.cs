/*
 * Keeps the open task tabs by task and shows them the current state of their task: the task, the
 * project's program instance names, whether the task differs from its saved state (never saved
 * counts as different) and the problems verification finds. A tab is shown its task when it is
 * attached and whenever the task changes (RefreshEditors); a tab whose task is unknown or removed
 * is told so. Closed tabs are detached; a reset detaches all (telling them).
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using FunctionalProgramming;
using TaskManager.Application;
using TaskManager.Application.Domain.Program;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages;

namespace TaskManager.Infrastructure.Adapters.PresenterManagers;

internal sealed class TaskPresenterManager : BaseReplyAgent
{
    private readonly Dictionary<Guid, List<ITaskEditor>> _editors = new();
    private readonly IRepositoryAgent<TaskAggregate> _tasks;
    private readonly IRepositoryAgent<Program> _programs;
    private readonly IEventStore _eventStore;

    public TaskPresenterManager(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<TaskAggregate> tasks,
        IRepositoryAgent<Program> programs, IEventStore eventStore) : base(errorHandler, logAgent)
    {
        _tasks = tasks;
        _programs = programs;
        _eventStore = eventStore;

        RegisterHandler<AttachEditor>(Handle);
        RegisterHandler<DetachEditor>(Handle);
        RegisterHandler<RefreshEditors>(Handle);
        RegisterHandler<ComponentRemoved>(Handle);
        RegisterHandler<DetachAllEditors>(Handle);
    }

    private Task Handle(AttachEditor c)
    {
        if (c.Editor is not ITaskEditor editor)
            return Task.CompletedTask;

        if (!_editors.TryGetValue(c.ComponentUId, out var editors))
            _editors[c.ComponentUId] = editors = [];
        if (!editors.Contains(editor))
            editors.Add(editor);

        return Show(c.ComponentUId, [editor]);
    }

    private void Handle(DetachEditor c)
    {
        if (c.Editor is ITaskEditor editor && _editors.TryGetValue(c.ComponentUId, out var editors))
        {
            editors.Remove(editor);
            if (editors.Count == 0)
                _editors.Remove(c.ComponentUId);
        }
    }

    private async Task Handle(RefreshEditors c)
    {
        foreach (var (taskUId, editors) in _editors.Where(pair => c.ComponentUId is null || pair.Key == c.ComponentUId).ToList())
            await Show(taskUId, editors);
    }

    private void Handle(ComponentRemoved c)
    {
        if (_editors.Remove(c.ComponentUId, out var editors))
            editors.ForEach(editor => editor.ShowRemoved());
    }

    private void Handle(DetachAllEditors c)
    {
        foreach (var editor in _editors.Values.SelectMany(editors => editors))
            editor.ShowRemoved();
        _editors.Clear();
    }

    private async Task Show(Guid taskUId, IReadOnlyList<ITaskEditor> editors)
    {
        if (await _tasks.Load(taskUId) is not { } aggregate)
        {
            foreach (var editor in editors)
                editor.ShowRemoved();
            return;
        }

        var task = aggregate.CreateSnapshot();
        var programs = (await _programs.LoadAll()).Select(program => program.InstanceName)
            .Order(StringComparer.OrdinalIgnoreCase).ToImmutableArray();
        var saved = await _eventStore.LoadSaved(taskUId);
        var isModified = !saved.IsSome || !task.HasSameSettingsAs(saved.Unwrap());
        // A fresh aggregate answers the problems; what it records is not kept.
        var problems = new TaskAggregate(task).Verify(programs.ToHashSet(StringComparer.OrdinalIgnoreCase));
        var state = new TaskEditorState(task, programs, isModified, problems);
        foreach (var editor in editors)
            editor.Show(state);
    }
}
