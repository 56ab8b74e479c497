/*
 * The messages of the project repository. The writes (sent) run one at a time and call back when
 * done: StoreProject puts a project in (create, open), ResetProject empties it, UpdateProject runs
 * a change on the project and hands back the domain events the change recorded (or the failure
 * that stopped it, leaving the project as it was), MarkProjectSaved records the snapshot just
 * written to the file. LoadProject (asked) answers the open project, None when there is none. The
 * callbacks run inside the write: they must not ask the repository.
 */
using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;

namespace ProjectTree.Application.Messages;

public sealed record StoreProject(ProjectSnapshot Project, string FileName, Func<Task> OnStored);

public sealed record ResetProject(Func<Task> OnReset);

public sealed record LoadProject;

public sealed record UpdateProject(Func<Project, Result<Unit>> Update, Func<UpdateProjectResult, Task> OnUpdated);

public sealed record MarkProjectSaved(ProjectSnapshot SavedProject, Func<Task> OnMarked);

/// <summary>
/// The open project: its current snapshot, its file, the snapshot last read from or written to
/// the file, and whether it changed since.
/// </summary>
public sealed record OpenProject(ProjectSnapshot Project, string FileName, ProjectSnapshot SavedProject, bool IsModified)
{
    public string Folder => Path.GetDirectoryName(FileName) ?? string.Empty;

    public string FullPath(string fileName) => Path.GetFullPath(Path.Combine(Folder, fileName));
}

/// <summary>
/// What UpdateProject hands back: the recorded events or the failure, and the open project after
/// the change (null when no project is open).
/// </summary>
public sealed record UpdateProjectResult(Result<ImmutableArray<DomainEvent>> Events, OpenProject? Project);

/// <summary>
/// To a creation agent: make what the new component needs outside the project file and answer
/// the component as it goes into the project.
/// </summary>
public sealed record PrepareComponent(ComponentSnapshot Component, OpenProject Project, Func<Result<ComponentSnapshot>, Task> OnPrepared);
