/*
 * Holds the open project: its current snapshot, its file name, the snapshot last read from or
 * written to the file and whether it changed since. Changes run one at a time on a Project built
 * from the current snapshot; only a change that succeeds replaces the snapshot and marks the
 * project modified. Reads see the last stored snapshot.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Properties;

namespace ProjectTree.DAL;

internal sealed class ProjectRepository : RepositoryAgent<Project, Guid>
{
    private Option<OpenProject> _project;

    public ProjectRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
    {
        RegisterHandler<StoreProject>(Handle);
        RegisterHandler<ResetProject>(Handle);
        RegisterHandler<UpdateProject>(Handle);
        RegisterHandler<MarkProjectSaved>(Handle);
        RegisterAskHandler<LoadProject, Option<OpenProject>>(_ => _project);
    }

    private Task Handle(StoreProject c)
    {
        _project = new OpenProject(c.Project, c.FileName, c.Project, false);
        return c.OnStored();
    }

    private Task Handle(ResetProject c)
    {
        _project = Prelude.None;
        return c.OnReset();
    }

    private Task Handle(UpdateProject c)
    {
        if (!_project.IsSome)
            return c.OnUpdated(new UpdateProjectResult(new InvalidOperationException(Resources.NoProjectOpened), null));

        var open = _project.Unwrap();
        var project = new Project(open.Project);
        var result = Prelude.TryCatch(() => c.Update(project)).Bind(r => r);
        if (result.IsFailed)
            return c.OnUpdated(new UpdateProjectResult(result.Error, open));

        var events = project.GetRecordedEvents().ToImmutableArray();
        var updated = open with { Project = project.CreateSnapshot(), IsModified = true };
        _project = updated;
        return c.OnUpdated(new UpdateProjectResult(events, updated));
    }

    private Task Handle(MarkProjectSaved c)
    {
        _project = _project.Map(open => open with
        {
            SavedProject = c.SavedProject,
            IsModified = !ReferenceEquals(open.Project, c.SavedProject)
        });
        return c.OnMarked();
    }
}
