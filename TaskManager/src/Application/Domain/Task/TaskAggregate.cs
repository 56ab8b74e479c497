/*
 * A task of the task manager: its name, type, period, priority and the programs it runs in order.
 * Each change checks its input and records what changed (TaskDomainEvents); a refused change
 * leaves the task as it was. Changes the project already made (a name or the links read from
 * ProjectTree, a program renamed there) are taken over without events, since the project needs no
 * telling. Verify marks the links whose program the project lacks and whether the task has errors.
 */
using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;

namespace TaskManager.Application.Domain.Task;

public sealed class TaskAggregate(TaskSnapshot state) : AggregateRoot<Guid>
{
    private TaskSnapshot _state = state;

    public override Guid UniqueId => _state.UniqueId;

    public string Name => _state.Name;

    public TaskSnapshot CreateSnapshot() => _state;

    public Result<Unit> Rename(string newName)
    {
        if (string.IsNullOrWhiteSpace(newName))
            return Fail(Texts.NameIsEmpty);

        newName = newName.Trim();
        if (newName == _state.Name)
            return Prelude.Ok();

        var oldName = _state.Name;
        _state = _state with { Name = newName };
        RecordEvent(new TaskRenamed(UniqueId, oldName, newName));
        return Prelude.Ok();
    }

    /// <summary>
    /// The name the project gave the task (renamed in the project tree).
    /// </summary>
    public void TakeNameFromProject(string name) => _state = _state with { Name = name };

    public Result<Unit> ChangeParameter(TaskParameter parameter, string value)
    {
        value = value?.Trim() ?? string.Empty;
        TaskSnapshot changed;
        switch (parameter)
        {
            case TaskParameter.Kind:
                if (!Enum.TryParse<TaskKind>(value, ignoreCase: true, out var kind) || !Enum.IsDefined(kind) || int.TryParse(value, out _))
                    return Fail(Texts.InvalidKind, string.Join(", ", Enum.GetNames<TaskKind>()));
                changed = _state with { Kind = kind };
                break;
            case TaskParameter.Period:
                if (!int.TryParse(value, out var period) || period < TaskSnapshot.MinPeriod || period > TaskSnapshot.MaxPeriod)
                    return Fail(Texts.InvalidPeriod, TaskSnapshot.MinPeriod, TaskSnapshot.MaxPeriod);
                changed = _state with { Period = period };
                break;
            case TaskParameter.Priority:
                if (!int.TryParse(value, out var priority) || priority < TaskSnapshot.MinPriority || priority > TaskSnapshot.MaxPriority)
                    return Fail(Texts.InvalidPriority, TaskSnapshot.MinPriority, TaskSnapshot.MaxPriority);
                changed = _state with { Priority = priority };
                break;
            default:
                return new ArgumentOutOfRangeException(nameof(parameter), parameter, null);
        }

        if (changed.HasSameSettingsAs(_state))
            return Prelude.Ok();

        _state = changed;
        RecordEvent(new TaskParameterChanged(UniqueId, parameter));
        return Prelude.Ok();
    }

    /// <summary>
    /// Links the programs, each at its execution order (clamped to the list; without an order at
    /// the end). The links are made in ascending order, so each name ends at the order recorded
    /// for it.
    /// </summary>
    public Result<Unit> LinkPrograms(ImmutableArray<string> programNames, ImmutableArray<int> executionOrders)
    {
        var links = _state.ProgramLinks.ToList();
        var requested = programNames
            .Select((name, i) => (Name: name.Trim(), Order: !executionOrders.IsDefault && i < executionOrders.Length ? executionOrders[i] : int.MaxValue))
            .OrderBy(link => link.Order)
            .ToList();

        foreach (var (name, _) in requested)
            if (links.Contains(name, StringComparer.OrdinalIgnoreCase) || requested.Count(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)) > 1)
                return Fail(Texts.ProgramAlreadyLinked, name, _state.Name);
        if (links.Count + requested.Count > TaskSnapshot.MaxProgramLinks)
            return Fail(Texts.TooManyProgramLinks, _state.Name, TaskSnapshot.MaxProgramLinks);
        if (requested.Count == 0)
            return Prelude.Ok();

        var orders = new List<int>();
        foreach (var (name, order) in requested)
        {
            var index = Math.Clamp(order, 0, links.Count);
            links.Insert(index, name);
            orders.Add(index);
        }

        _state = _state with { ProgramLinks = [.. links] };
        RecordEvent(new ProgramsLinked(UniqueId, [.. requested.Select(r => r.Name)], [.. orders]));
        return Prelude.Ok();
    }

    public Result<Unit> UnlinkProgram(string programName)
    {
        var index = _state.IndexOfLink(programName);
        if (index < 0)
            return Fail(Texts.ProgramLinkNotFound, programName, _state.Name);

        var link = _state.ProgramLinks[index];
        _state = _state with { ProgramLinks = _state.ProgramLinks.RemoveAt(index), InvalidLinks = _state.InvalidLinks.Remove(link) };
        RecordEvent(new ProgramUnlinked(UniqueId, link, index));
        return Prelude.Ok();
    }

    /// <summary>
    /// Moves a link to a new execution order (clamped to the list).
    /// </summary>
    public Result<Unit> MoveProgramLink(string programName, int newOrder)
    {
        var index = _state.IndexOfLink(programName);
        if (index < 0)
            return Fail(Texts.ProgramLinkNotFound, programName, _state.Name);

        var link = _state.ProgramLinks[index];
        var links = _state.ProgramLinks.RemoveAt(index);
        newOrder = Math.Clamp(newOrder, 0, links.Length);
        if (newOrder == index)
            return Prelude.Ok();

        _state = _state with { ProgramLinks = links.Insert(newOrder, link) };
        RecordEvent(new ProgramLinkMoved(UniqueId, link, index, newOrder));
        return Prelude.Ok();
    }

    /// <summary>
    /// The links the project holds for the task (linked or unlinked in the project tree).
    /// </summary>
    public void TakeLinksFromProject(ImmutableArray<string> programLinks) =>
        _state = _state with
        {
            ProgramLinks = programLinks,
            InvalidLinks = _state.InvalidLinks.Intersect(programLinks)
        };

    /// <summary>
    /// A program of the project got a new instance name: its links follow.
    /// </summary>
    public void RenameProgramLinks(string oldName, string newName) =>
        _state = _state with
        {
            ProgramLinks = [.. _state.ProgramLinks.Select(link => string.Equals(link, oldName, StringComparison.OrdinalIgnoreCase) ? newName : link)],
            InvalidLinks = _state.InvalidLinks.Remove(oldName)
        };

    /// <summary>
    /// Checks the task against the programs the project has: a link to a missing program becomes
    /// invalid (and valid again once the program is back), a setting out of its range is a
    /// problem; the task has errors while there are problems. Answers the problems.
    /// </summary>
    public ImmutableArray<string> Verify(IReadOnlySet<string> programNames)
    {
        var problems = ImmutableArray.CreateBuilder<string>();
        var invalid = _state.InvalidLinks;
        for (var order = 0; order < _state.ProgramLinks.Length; order++)
        {
            var link = _state.ProgramLinks[order];
            var isValid = programNames.Contains(link);
            if (!isValid)
                problems.Add(string.Format(Texts.InvalidProgramLinkMessage, _state.Name, link));

            if (isValid && invalid.Contains(link))
            {
                invalid = invalid.Remove(link);
                RecordEvent(new ProgramLinkBecameValid(UniqueId, link, order));
            }
            else if (!isValid && !invalid.Contains(link))
            {
                invalid = invalid.Add(link);
                RecordEvent(new ProgramLinkBecameInvalid(UniqueId, _state.Name, link, order));
            }
        }

        if (_state.Period is < TaskSnapshot.MinPeriod or > TaskSnapshot.MaxPeriod)
            problems.Add(string.Format(Texts.InvalidPeriod, TaskSnapshot.MinPeriod, TaskSnapshot.MaxPeriod));
        if (_state.Priority is < TaskSnapshot.MinPriority or > TaskSnapshot.MaxPriority)
            problems.Add(string.Format(Texts.InvalidPriority, TaskSnapshot.MinPriority, TaskSnapshot.MaxPriority));
        if (string.IsNullOrWhiteSpace(_state.Name))
            problems.Add(Texts.NameIsEmpty);

        var hasErrors = problems.Count > 0;
        if (hasErrors != _state.HasErrors)
            RecordEvent(hasErrors ? new TaskErrorDetected(UniqueId) : new TaskErrorFixed(UniqueId));

        _state = _state with { InvalidLinks = invalid, HasErrors = hasErrors };
        return problems.ToImmutable();
    }

    /// <summary>
    /// Returns to the saved settings: the name and the links are changed back with their events
    /// (links not saved are unlinked, saved links missing are linked, then the order is restored),
    /// the other settings quietly.
    /// </summary>
    public Result<Unit> Restore(TaskSnapshot saved)
    {
        var renamed = Rename(saved.Name);
        if (renamed.IsFailed)
            return renamed;

        foreach (var link in _state.ProgramLinks.Where(link => saved.IndexOfLink(link) < 0).ToList())
            UnlinkProgram(link);

        var missing = saved.ProgramLinks.Where(link => _state.IndexOfLink(link) < 0).ToImmutableArray();
        if (missing.Length > 0)
        {
            var linked = LinkPrograms(missing, [.. missing.Select(saved.IndexOfLink)]);
            if (linked.IsFailed)
                return linked;
        }

        for (var order = 0; order < saved.ProgramLinks.Length; order++)
            MoveProgramLink(saved.ProgramLinks[order], order);

        if (saved.Kind != _state.Kind || saved.Period != _state.Period || saved.Priority != _state.Priority)
        {
            _state = _state with { Kind = saved.Kind, Period = saved.Period, Priority = saved.Priority };
            RecordEvent(new TaskParameterChanged(UniqueId, TaskParameter.Kind));
        }

        return Prelude.Ok();
    }

    private static Result<Unit> Fail(string format, params object[] args) =>
        new InvalidOperationException(string.Format(format, args));
}
