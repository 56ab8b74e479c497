/*
 * What the tab of a task shows and does. The task's name (renamed with Rename: the project tree
 * follows), its type, period and priority (each change applied at once, refused values shown as
 * the status and put back), the programs it runs in order (Link the selected program of the
 * project, Unlink, Move up and down), the problems verification finds, and Save, Verify and Roll
 * back (to the state last saved). The state comes from Show; what the user changes goes to the
 * services, whose outcome comes back through Show. A failure is shown as the status; an
 * exception also goes to the error agent.
 */
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using AgentModel.Contract;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FunctionalProgramming;
using TaskManager.Application;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Infrastructure.Adapters;

public sealed partial class TaskContext(
    TaskPresenter presenter,
    IRenameTaskService renameTask,
    IChangeTaskParameterService changeTaskParameter,
    ILinkProgramsToTaskService linkPrograms,
    IUnlinkProgramFromTaskService unlinkProgram,
    ISaveTaskService saveTask,
    IVerifyTaskService verifyTask,
    IRollbackTaskOrchestratorFactory rollbackTask,
    IAgent<Exception> errorHandler) : ObservableObject
{
    private TaskEditorState? _state;

    /// <summary>
    /// Set while Show puts the task's values into the fields, so that they are not taken as the
    /// user's changes.
    /// </summary>
    private bool _showing;

    public ImmutableArray<string> Kinds { get; } = [.. Enum.GetNames<TaskKind>()];

    public ObservableCollection<ProgramLinkItem> Links { get; } = [];

    public ObservableCollection<string> AvailablePrograms { get; } = [];

    /// <summary>
    /// Whether a task has been shown (and not removed since).
    /// </summary>
    public bool IsShown => _state is not null;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string? _kind;

    [ObservableProperty]
    private decimal? _period;

    [ObservableProperty]
    private decimal? _priority;

    [ObservableProperty]
    private ProgramLinkItem? _selectedLink;

    [ObservableProperty]
    private string? _selectedProgram;

    [ObservableProperty]
    private string _problems = string.Empty;

    [ObservableProperty]
    private bool _hasProblems;

    [ObservableProperty]
    private bool _isEditable;

    [ObservableProperty]
    private string _status = Texts.Loading;

    public decimal MinPeriod => TaskSnapshot.MinPeriod;

    public decimal MaxPeriod => TaskSnapshot.MaxPeriod;

    public decimal MinPriority => TaskSnapshot.MinPriority;

    public decimal MaxPriority => TaskSnapshot.MaxPriority;

    public void Show(TaskEditorState state)
    {
        _showing = true;
        try
        {
            var selectedLink = SelectedLink?.Name;
            var selectedProgram = SelectedProgram;
            _state = state;
            Name = state.Task.Name;
            Kind = state.Task.Kind.ToString();
            Period = state.Task.Period;
            Priority = state.Task.Priority;

            Links.Clear();
            for (var order = 0; order < state.Task.ProgramLinks.Length; order++)
            {
                var link = state.Task.ProgramLinks[order];
                Links.Add(new ProgramLinkItem(order, link, !state.Task.InvalidLinks.Contains(link)));
            }

            AvailablePrograms.Clear();
            foreach (var program in state.Programs.Where(program => state.Task.IndexOfLink(program) < 0))
                AvailablePrograms.Add(program);

            SelectedLink = Links.FirstOrDefault(link => string.Equals(link.Name, selectedLink, StringComparison.OrdinalIgnoreCase));
            SelectedProgram = AvailablePrograms.FirstOrDefault(program => program == selectedProgram);
            Problems = string.Join(Environment.NewLine, state.Problems);
            HasProblems = state.Problems.Length > 0;
            IsEditable = true;
            if (Status == Texts.Loading || Status == Texts.Removed)
                Status = string.Empty;
        }
        finally
        {
            _showing = false;
        }
    }

    public void ShowRemoved()
    {
        _state = null;
        IsEditable = false;
        Status = Texts.Removed;
    }

    public Task Save() => _state is { } state
        ? Run(() => saveTask.Handle(new SaveTask(state.Task.UniqueId)), Texts.Saved)
        : Task.CompletedTask;

    [RelayCommand]
    private Task Rename() => OnTask(task => renameTask.Handle(new RenameTask(task.UniqueId, Name)));

    [RelayCommand]
    private Task Link() => SelectedProgram is { } program
        ? OnTask(task => linkPrograms.Handle(new LinkProgramsToTask(task.UniqueId, [program], [task.ProgramLinks.Length])))
        : Task.CompletedTask;

    [RelayCommand]
    private Task Unlink() => SelectedLink is { } link
        ? OnTask(task => unlinkProgram.Handle(new UnlinkProgramFromTask(task.UniqueId, link.Name)))
        : Task.CompletedTask;

    [RelayCommand]
    private Task MoveUp() => SelectedLink is { } link
        ? OnTask(task => changeTaskParameter.Handle(new ChangeProgramLinkOrder(task.UniqueId, link.Name, link.Order - 1)))
        : Task.CompletedTask;

    [RelayCommand]
    private Task MoveDown() => SelectedLink is { } link
        ? OnTask(task => changeTaskParameter.Handle(new ChangeProgramLinkOrder(task.UniqueId, link.Name, link.Order + 1)))
        : Task.CompletedTask;

    [RelayCommand]
    private Task SaveChanges() => Save();

    [RelayCommand]
    private Task Verify() => OnTask(async task =>
    {
        var verified = await verifyTask.Handle(new VerifyTask(task.UniqueId));
        verified.Tap(problems => presenter.ShowStatus(problems.IsEmpty ? Texts.NoProblems : string.Join(Environment.NewLine, problems)));
        return verified.Map(_ => Unit.Default);
    });

    [RelayCommand]
    private Task Rollback() => OnTask(task => rollbackTask.Create(new RollbackTask(task.UniqueId)).Run(), Texts.RolledBack);

    partial void OnKindChanged(string? value) => ChangeParameter(TaskParameter.Kind, value);

    partial void OnPeriodChanged(decimal? value) => ChangeParameter(TaskParameter.Period, value?.ToString("0"));

    partial void OnPriorityChanged(decimal? value) => ChangeParameter(TaskParameter.Priority, value?.ToString("0"));

    private void ChangeParameter(TaskParameter parameter, string? value)
    {
        if (_showing || _state is null || value is null)
            return;

        _ = OnTask(task => changeTaskParameter.Handle(new ChangeTaskParameter(task.UniqueId, parameter, value)));
    }

    private Task OnTask(Func<TaskSnapshot, Task<Result<Unit>>> action, string? done = null) =>
        _state is { } state ? Run(() => action(state.Task), done) : Task.CompletedTask;

    /// <summary>
    /// Runs a job of the tab: its refusal is shown as the status (and a refused change put back by
    /// showing the task again), an exception also goes to the error agent.
    /// </summary>
    internal async Task Run(Func<Task<Result<Unit>>> action, string? done = null)
    {
        try
        {
            var result = await action();
            if (result.IsFailed)
            {
                presenter.ShowStatus(result.Error.Message);
                TaskPresenter.OnUi(() =>
                {
                    if (_state is { } state)
                        Show(state);
                });
            }
            else if (done is not null)
                presenter.ShowStatus(done);
        }
        catch (Exception exception)
        {
            presenter.ShowStatus(exception.Message);
            await errorHandler.Send(exception);
        }
    }
}

/// <summary>
/// A program the task runs: its execution order, its instance name and whether the project has
/// it.
/// </summary>
public sealed record ProgramLinkItem(int Order, string Name, bool IsValid)
{
    public string State => IsValid ? string.Empty : Texts.InvalidProgramLinkTitle;
}
