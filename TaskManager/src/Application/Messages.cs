/*
 * The messages of the plug-in's agents. The repositories (one per aggregate) take writes by Send,
 * one at a time, each calling back when done: StoreAggregate puts a state in (replacing the state
 * of that id), RemoveAggregate and ClearAggregates take states out, UpdateAggregate runs a change
 * on an aggregate built from the stored state and stores the result only when the change
 * succeeds, handing back the events it recorded. LoadAggregate and LoadAllAggregates are asked:
 * the aggregate of an id (null when none) and all of them. The task serializer writes (Send) and
 * reads (Ask) task files. The presenter managers keep the open tabs and show them the current
 * state. The callbacks run inside the agent's work: they must not call the same agent.
 */
using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;

namespace TaskManager.Application.Messages;

public sealed record StoreAggregate<TSnapshot>(TSnapshot Snapshot, Func<Task> OnStored);

public sealed record RemoveAggregate(Guid UniqueId, Func<Task> OnRemoved);

public sealed record ClearAggregates(Func<Task> OnCleared);

public sealed record LoadAggregate(Guid UniqueId);

public sealed record LoadAllAggregates;

public sealed record UpdateAggregate<TAggregate>(Guid UniqueId, Func<TAggregate, Result<Unit>> Change, Func<UpdateResult<TAggregate>, Task> OnUpdated)
    where TAggregate : class;

/// <summary>
/// What UpdateAggregate hands back: the recorded events, or the failure (no such aggregate, or
/// the change refused), and the aggregate after the change (null on failure).
/// </summary>
public sealed record UpdateResult<TAggregate>(Result<ImmutableArray<DomainEvent>> Events, TAggregate? Aggregate) where TAggregate : class;

/// <summary>
/// To the task serializer: write the task's settings to its file (a failure is handed back).
/// </summary>
public sealed record WriteTaskFile(TaskSnapshot Task, Func<Result<Unit>, Task> OnWritten);

/// <summary>
/// Asked of the task serializer: the settings in a task file (Result&lt;Option&lt;TaskSnapshot&gt;&gt;;
/// None when the file does not exist, a failure when it cannot be read).
/// </summary>
public sealed record ReadTaskFile(string FileName);

/// <summary>
/// To a presenter manager: show the state of the component in this tab from now on.
/// </summary>
public sealed record AttachEditor(Guid ComponentUId, object Editor);

/// <summary>
/// To a presenter manager: the tab was closed.
/// </summary>
public sealed record DetachEditor(Guid ComponentUId, object Editor);

/// <summary>
/// To a presenter manager: show the current state in the tabs of the component (every tab when
/// ComponentUId is null).
/// </summary>
public sealed record RefreshEditors(Guid? ComponentUId = null);

/// <summary>
/// To a presenter manager: tell the tabs of the component that it left the project.
/// </summary>
public sealed record ComponentRemoved(Guid ComponentUId);

/// <summary>
/// To a presenter manager: forget every tab (the project was reset).
/// </summary>
public sealed record DetachAllEditors;
