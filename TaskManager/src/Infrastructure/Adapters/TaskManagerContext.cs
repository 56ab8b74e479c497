/*
 * What the tab of the task manager shows and does: its tasks in order (name, type, period,
 * priority and the programs each runs) and the project's programs; Build checks every task
 * (the problems are shown, or that there are none). A failure is shown as the status; an
 * exception also goes to the error agent.
 */
using System.Collections.ObjectModel;
using AgentModel.Contract;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FunctionalProgramming;
using TaskManager.Application;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Infrastructure.Adapters;

public sealed partial class TaskManagerContext(
    TaskManagerPresenter presenter,
    IBuildTaskService buildTask,
    IAgent<Exception> errorHandler) : ObservableObject
{
    public ObservableCollection<TaskItem> Tasks { get; } = [];

    public ObservableCollection<string> Programs { get; } = [];

    public bool IsShown { get; private set; }

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _status = Texts.Loading;

    public void Show(TaskManagerEditorState state)
    {
        IsShown = true;
        Name = state.Name;
        Tasks.Clear();
        foreach (var task in state.Tasks)
            Tasks.Add(new TaskItem(task));
        Programs.Clear();
        foreach (var program in state.Programs)
            Programs.Add(program);
        if (Status == Texts.Loading)
            Status = string.Empty;
    }

    [RelayCommand]
    private Task Build() => Run(async () =>
    {
        var built = await buildTask.Handle(new BuildTask(presenter.ComponentUId));
        built.Tap(problems => presenter.ShowStatus(problems.IsEmpty ? Texts.NoProblems : string.Join(Environment.NewLine, problems)));
        return built.Map(_ => Unit.Default);
    });

    internal async Task Run(Func<Task<Result<Unit>>> action)
    {
        try
        {
            var result = await action();
            if (result.IsFailed)
                presenter.ShowStatus(result.Error.Message);
        }
        catch (Exception exception)
        {
            presenter.ShowStatus(exception.Message);
            await errorHandler.Send(exception);
        }
    }
}

/// <summary>
/// A task as the task-manager tab lists it.
/// </summary>
public sealed record TaskItem(TaskSnapshot Task)
{
    public string Name => Task.Name;

    public string Kind => Task.Kind.ToString();

    public string Period => Task.Kind == TaskKind.Cyclic ? $"{Task.Period} ms" : "—";

    public int Priority => Task.Priority;

    public string Programs => string.Join(", ", Task.ProgramLinks);
}
