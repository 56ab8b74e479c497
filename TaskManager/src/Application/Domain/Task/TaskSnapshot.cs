/*
 * The state of a task. The settings (name, type, period, priority and the ordered names of the
 * programs it runs, as their instance names) are what its file keeps; the task manager it belongs
 * to, its file, the links found invalid and whether verification found errors are known only
 * while the plug-in runs. Every record is immutable; TaskAggregate builds a new one per change.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace TaskManager.Application.Domain.Task;

/// <summary>
/// How a task is started: every Period milliseconds, or again as soon as it ended.
/// </summary>
public enum TaskKind
{
    Cyclic,
    Freewheeling
}

/// <summary>
/// The settings of a task that the editor changes one at a time.
/// </summary>
public enum TaskParameter
{
    Kind,
    Period,
    Priority
}

public sealed record TaskSnapshot
{
    public const int MinPeriod = 1;
    public const int MaxPeriod = 100_000;
    public const int DefaultPeriod = 10;
    public const int MinPriority = 0;
    public const int MaxPriority = 31;
    public const int DefaultPriority = 1;

    /// <summary>
    /// How many programs one task may run.
    /// </summary>
    public const int MaxProgramLinks = 16;

    public Guid UniqueId { get; init; }

    public string Name { get; init; } = string.Empty;

    [JsonConverter(typeof(JsonStringEnumConverter<TaskKind>))]
    public TaskKind Kind { get; init; } = TaskKind.Cyclic;

    /// <summary>
    /// Milliseconds between two starts of a cyclic task.
    /// </summary>
    public int Period { get; init; } = DefaultPeriod;

    public int Priority { get; init; } = DefaultPriority;

    /// <summary>
    /// Instance names of the programs the task runs, in execution order.
    /// </summary>
    public ImmutableArray<string> ProgramLinks { get; init; } = ImmutableArray<string>.Empty;

    [JsonIgnore]
    public Guid ManagerUId { get; init; }

    /// <summary>
    /// Full path of the task's file.
    /// </summary>
    [JsonIgnore]
    public string FileName { get; init; } = string.Empty;

    /// <summary>
    /// The links whose program the project does not have (by the last verification).
    /// </summary>
    [JsonIgnore]
    public ImmutableHashSet<string> InvalidLinks { get; init; } = ImmutableHashSet.Create<string>(StringComparer.OrdinalIgnoreCase);

    [JsonIgnore]
    public bool HasErrors { get; init; }

    /// <summary>
    /// Whether the two hold the same settings (what a file keeps).
    /// </summary>
    public bool HasSameSettingsAs(TaskSnapshot other) =>
        UniqueId == other.UniqueId
        && Name == other.Name
        && Kind == other.Kind
        && Period == other.Period
        && Priority == other.Priority
        && ProgramLinks.SequenceEqual(other.ProgramLinks, StringComparer.OrdinalIgnoreCase);

    public int IndexOfLink(string programName) =>
        ProgramLinks.IndexOf(programName, 0, ProgramLinks.Length, StringComparer.OrdinalIgnoreCase);
}
