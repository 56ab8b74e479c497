/*
 * What the plug-in's tabs show, as the presenter managers hand it to them: a task tab gets the
 * task, the instance names of the project's programs (what it can link), whether the task differs
 * from its saved state and the problems verification finds; the task-manager tab gets its name,
 * its tasks and the programs. Show may be called from any thread; the tab applies it on the UI
 * thread.
 */
using System.Collections.Immutable;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Application;

public interface ITaskEditor
{
    void Show(TaskEditorState state);

    /// <summary>
    /// The task left the project (or the project was reset).
    /// </summary>
    void ShowRemoved();
}

public sealed record TaskEditorState(TaskSnapshot Task, ImmutableArray<string> Programs, bool IsModified, ImmutableArray<string> Problems);

public interface ITaskManagerEditor
{
    void Show(TaskManagerEditorState state);
}

public sealed record TaskManagerEditorState(string Name, ImmutableArray<TaskSnapshot> Tasks, ImmutableArray<string> Programs);
