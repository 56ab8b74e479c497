/*
 * The project aggregate: a project snapshot and the changes the jobs make to it. Each change
 * checks its rules, builds the next snapshot and records what it did as domain events; a change
 * that breaks a rule returns a failure and leaves the snapshot as it was. Names are unique in the
 * whole project, compared without case, over component names and program instance names (they
 * become IEC identifiers in one name space).
 */
using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Properties;

namespace ProjectTree.Application.Domain.Project;

public sealed class Project : AggregateRoot<Guid>
{
    private ProjectSnapshot _state;

    public Project(ProjectSnapshot state) => _state = state;

    public override Guid UniqueId => _state.ProjectUId;

    public ProjectSnapshot CreateSnapshot() => _state;

    public Option<ComponentSnapshot> Find(Guid componentUId) => Get(componentUId).AsOption();

    public IEnumerable<ComponentSnapshot> ChildrenOf(Guid parentUId) =>
        _state.Components.Where(c => c.ParentUId == parentUId);

    public bool IsNameTaken(string name, Guid exceptComponentUId = default) =>
        _state.Components.Any(c => c.UniqueId != exceptComponentUId &&
                                   (string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase) ||
                                    string.Equals(c.InstanceName, name, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Adds the component after its parent's last descendant. The parent must exist (except for
    /// the root) and the name must be free.
    /// </summary>
    public Result<Unit> AddComponent(ComponentSnapshot component)
    {
        if (component.ParentUId != Guid.Empty && Get(component.ParentUId) is null)
            return Fail(Resources.ComponentNotFound, component.ParentUId);
        if (IsNameTaken(component.Name) || (component.InstanceName.Length > 0 && IsNameTaken(component.InstanceName)))
            return Fail(Resources.NameAlreadyInUse, component.InstanceName.Length > 0 ? component.InstanceName : component.Name);
        if (Get(component.UniqueId) is not null)
            return Fail(Resources.ComponentAlreadyExists, component.UniqueId);

        var index = component.ParentUId == Guid.Empty ? _state.Components.Count : IndexAfterSubtree(component.ParentUId);
        _state = _state with { Components = _state.Components.Insert(index, component) };

        RecordEvent(component.Kind switch
        {
            _ when component.Kind.IsPou() => new PouAdded(component),
            ComponentKind.TaskManager => new TaskManagerAdded(component),
            _ => new ComponentAdded(component)
        });
        return Prelude.Ok();
    }

    /// <summary>
    /// Removes the component with all its descendants; the links of removed programs are taken
    /// out of every task. Records ProgramUnlinked for each such link, then ComponentRemoved for
    /// each removed component, children first.
    /// </summary>
    public Result<Unit> RemoveComponent(Guid componentUId)
    {
        if (Get(componentUId) is not { } component)
            return Fail(Resources.ComponentNotFound, componentUId);

        var removed = Subtree(component).ToList();
        var removedInstances = removed.Where(c => c.Kind == ComponentKind.Program).Select(c => c.InstanceName).ToList();
        var components = _state.Components.RemoveAll(c => removed.Contains(c));

        foreach (var task in components.Where(c => c.Kind == ComponentKind.Task).ToList())
        {
            var unlinked = task.ProgramLinks.Where(link => removedInstances.Contains(link, StringComparer.OrdinalIgnoreCase)).ToList();
            if (unlinked.Count == 0)
                continue;

            components = components.Replace(task, task with { ProgramLinks = task.ProgramLinks.RemoveRange(unlinked) });
            unlinked.ForEach(link => RecordEvent(new ProgramUnlinked(task.UniqueId, link)));
        }

        _state = _state with { Components = components };
        Enumerable.Reverse(removed).ToList().ForEach(c => RecordEvent(new ComponentRemoved(c)));
        return Prelude.Ok();
    }

    /// <summary>
    /// Gives the component a new name; a program's instance name follows its name, and the task
    /// links of the old instance name are renamed with it.
    /// </summary>
    public Result<Unit> Rename(Guid componentUId, string newName)
    {
        if (Get(componentUId) is not { } component)
            return Fail(Resources.ComponentNotFound, componentUId);
        if (string.IsNullOrWhiteSpace(newName))
            return Fail(Resources.NameIsEmpty, component.Name);
        if (IsNameTaken(newName, componentUId))
            return Fail(Resources.NameAlreadyInUse, newName);
        if (string.Equals(component.Name, newName, StringComparison.Ordinal))
            return Prelude.Ok();

        var renamed = component with
        {
            Name = newName,
            InstanceName = component.Kind == ComponentKind.Program ? newName : component.InstanceName
        };
        Replace(component, renamed);

        if (component.Kind == ComponentKind.Program)
        {
            foreach (var task in _state.Components.Where(c => c.Kind == ComponentKind.Task).ToList())
                if (task.ProgramLinks.Contains(component.InstanceName, StringComparer.OrdinalIgnoreCase))
                    Replace(task, task with
                    {
                        ProgramLinks = task.ProgramLinks.Select(link =>
                            string.Equals(link, component.InstanceName, StringComparison.OrdinalIgnoreCase) ? newName : link).ToImmutableArray()
                    });
            RecordEvent(new InstanceNameChanged(componentUId, newName));
        }

        RecordEvent(new ComponentChanged(renamed));
        return Prelude.Ok();
    }

    public Result<Unit> SetFileNames(Guid componentUId, ImmutableArray<string> fileNames)
    {
        if (Get(componentUId) is not { } component)
            return Fail(Resources.ComponentNotFound, componentUId);

        var changed = component with { FileNames = fileNames };
        Replace(component, changed);
        RecordEvent(new ComponentChanged(changed));
        return Prelude.Ok();
    }

    /// <summary>
    /// Puts back the saved name of a component (as Rename does, so a program's instance name and
    /// task links follow) and, for a task, its saved program links. File names stay: they follow
    /// the files on disk. Records the events of the differences.
    /// </summary>
    public Result<Unit> Restore(ComponentSnapshot saved)
    {
        if (Get(saved.UniqueId) is not { } component)
            return Fail(Resources.ComponentNotFound, saved.UniqueId);

        if (!string.Equals(component.Name, saved.Name, StringComparison.Ordinal))
        {
            var renamed = Rename(saved.UniqueId, saved.Name);
            if (renamed.IsFailed)
                return renamed;
            component = Get(saved.UniqueId)!;
        }

        if (component.Kind == ComponentKind.Task && !component.ProgramLinks.SequenceEqual(saved.ProgramLinks))
        {
            Replace(component, component with { ProgramLinks = saved.ProgramLinks });
            foreach (var link in component.ProgramLinks.Except(saved.ProgramLinks))
                RecordEvent(new ProgramUnlinked(saved.UniqueId, link));
            foreach (var link in saved.ProgramLinks.Except(component.ProgramLinks))
                RecordEvent(new ProgramLinked(saved.UniqueId, link, component.Name));
        }

        return Prelude.Ok();
    }

    /// <summary>
    /// The task's limit of linked programs (null: none) is checked by the caller against the
    /// target. Each program must exist and not be linked to this task yet; the links are put at
    /// their indexes (clamped to the list) in the given order.
    /// </summary>
    public Result<Unit> LinkPrograms(Guid taskUId, ImmutableArray<int> linkIndexes, ImmutableArray<string> programNames)
    {
        var found = FindTask(taskUId);
        if (found.IsFailed)
            return found.Error;
        var task = found.Value;

        var links = task.ProgramLinks.ToList();
        for (var i = 0; i < programNames.Length; i++)
        {
            var name = programNames[i];
            if (!_state.Components.Any(c => c.Kind == ComponentKind.Program && string.Equals(c.InstanceName, name, StringComparison.OrdinalIgnoreCase)))
                return Fail(Resources.ProgramNotFound, name);
            if (links.Contains(name, StringComparer.OrdinalIgnoreCase))
                return Fail(Resources.ProgramAlreadyLinked, name, task.Name);

            var index = i < linkIndexes.Length ? linkIndexes[i] : links.Count;
            links.Insert(Math.Clamp(index, 0, links.Count), name);
        }

        Replace(task, task with { ProgramLinks = links.ToImmutableArray() });
        foreach (var name in programNames)
            RecordEvent(new ProgramLinked(taskUId, name, task.Name));
        return Prelude.Ok();
    }

    public Result<Unit> UnlinkProgram(Guid taskUId, string programName)
    {
        var found = FindTask(taskUId);
        if (found.IsFailed)
            return found.Error;
        var task = found.Value;

        var link = task.ProgramLinks.FirstOrDefault(l => string.Equals(l, programName, StringComparison.OrdinalIgnoreCase));
        if (link is null)
            return Fail(Resources.ProgramLinkNotFound, programName, task.Name);

        Replace(task, task with { ProgramLinks = task.ProgramLinks.Remove(link) });
        RecordEvent(new ProgramUnlinked(taskUId, link));
        return Prelude.Ok();
    }

    /// <summary>
    /// Moves a program link of a task to a new position (clamped to the list). The links from the
    /// first moved position on are recorded as unlinked, then as linked in their new order.
    /// </summary>
    public Result<Unit> MoveProgramLink(Guid taskUId, string programName, int newOrder)
    {
        var found = FindTask(taskUId);
        if (found.IsFailed)
            return found.Error;
        var task = found.Value;

        var link = task.ProgramLinks.FirstOrDefault(l => string.Equals(l, programName, StringComparison.OrdinalIgnoreCase));
        if (link is null)
            return Fail(Resources.ProgramLinkNotFound, programName, task.Name);

        var links = task.ProgramLinks.Remove(link);
        var moved = links.Insert(Math.Clamp(newOrder, 0, links.Length), link);
        Replace(task, task with { ProgramLinks = moved });
        var first = Math.Min(task.ProgramLinks.IndexOf(link), moved.IndexOf(link));
        foreach (var shifted in task.ProgramLinks.Skip(first))
            RecordEvent(new ProgramUnlinked(taskUId, shifted));
        foreach (var shifted in moved.Skip(first))
            RecordEvent(new ProgramLinked(taskUId, shifted, task.Name));
        return Prelude.Ok();
    }

    /// <summary>
    /// Raises the revision; called by a save that follows a change.
    /// </summary>
    public Result<Unit> NextRevision()
    {
        _state = _state with { Revision = _state.Revision + 1 };
        return Prelude.Ok();
    }

    private ComponentSnapshot? Get(Guid componentUId) => _state.Components.Find(c => c.UniqueId == componentUId);

    private Result<ComponentSnapshot> FindTask(Guid taskUId) =>
        Get(taskUId) switch
        {
            { Kind: ComponentKind.Task } task => task,
            { } other => new InvalidOperationException(string.Format(Resources.NotATask, other.Name)),
            null => new InvalidOperationException(string.Format(Resources.ComponentNotFound, taskUId))
        };

    private void Replace(ComponentSnapshot oldComponent, ComponentSnapshot newComponent) =>
        _state = _state with { Components = _state.Components.Replace(oldComponent, newComponent) };

    private IEnumerable<ComponentSnapshot> Subtree(ComponentSnapshot component) =>
        ChildrenOf(component.UniqueId).SelectMany(Subtree).Prepend(component);

    private int IndexAfterSubtree(Guid parentUId)
    {
        var parent = _state.Components.First(c => c.UniqueId == parentUId);
        var last = Subtree(parent).Select(c => _state.Components.IndexOf(c)).Max();
        return last + 1;
    }

    private static Result<Unit> Fail(string format, params object[] args) =>
        new InvalidOperationException(string.Format(format, args));
}
