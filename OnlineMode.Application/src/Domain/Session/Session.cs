/*
 * Routes each command type to a private handler that rewrites the session's immutable lists and
 * records domain events, mostly on transitions such as the first forced variable appearing or the
 * last prepared value being cleared. Both constructors must call RegisterCommands, and
 * CreateSnapshot and the snapshot constructor must carry the same fields, so a new field needs
 * both. Variables are keyed by a Guid and by an ordinal hash, and the add paths keep both unique.
 * Polling is tracked by Guid while forcing is tracked by hash, so the force and unforce handlers
 * translate Guids to hashes through FindVariableById.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel;
using OnlineMode.Application.Domain.Session.Commands;
using OnlineMode.Application.Domain.Session.Events;
using OnlineMode.Application.Messages;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace OnlineMode.Application.Domain.Session;

public class Session : AggregateRoot<int>
{
    public override int UniqueId { get; }

    /// <summary>
    /// All known variables, in the order the add paths leave them. FindVariableById uses
    /// SingleOrDefault, which throws on a second match, so this list relies on VariableId staying
    /// unique.
    /// </summary>
    private FList<Variable> _variables = FList<Variable>.Empty;
    /// <summary>
    /// Guids of the variables being polled. Removing an ID here leaves the variable itself in
    /// _variables.
    /// </summary>
    private FList<Guid> _pollingVariableUIds = FList<Guid>.Empty;
    /// <summary>
    /// Forced state is kept by variable hash rather than Guid, so commands that carry hash lists
    /// can replace it directly.
    /// </summary>
    private FList<string> _forcedOnDeviceVariableHashes = FList<string>.Empty;
    private FList<Breakpoint> _breakpoints = FList<Breakpoint>.Empty;
    private Option<DebuggingTask> _currentDebuggingTask;
    private Option<DebuggingComponent> _currentDebuggingComponent;

    internal Session(int uniqueId)
    {
        UniqueId = uniqueId;

        RegisterCommands();
    }

    /// <summary>
    /// Restores every field from the snapshot. Handlers still have to be registered, because the
    /// snapshot holds only state.
    /// </summary>
    internal Session(SessionSnapshot snapshot)
    {
        UniqueId = snapshot.UniqueId;
        _variables = snapshot.Variables;
        _pollingVariableUIds = snapshot.PollingVariableUIds;
        _forcedOnDeviceVariableHashes = snapshot.ForcedOnDeviceVariableHashes;
        _breakpoints = snapshot.Breakpoints;
        _currentDebuggingTask = snapshot.CurrentDebuggingTask;
        _currentDebuggingComponent = snapshot.CurrentDebuggingComponent;

        RegisterCommands();
    }

    /// <summary>
    /// Must list the same fields, in the same order, that the snapshot constructor reads back.
    /// </summary>
    internal SessionSnapshot CreateSnapshot() =>
        new(UniqueId, _variables, _pollingVariableUIds, _forcedOnDeviceVariableHashes, _breakpoints,
            _currentDebuggingTask, _currentDebuggingComponent);

    /// <summary>
    /// Returns none for an unknown ID. Handlers that need a match turn that none into an
    /// InvalidOperationException.
    /// </summary>
    internal Option<Variable> FindVariableById(Guid variableId)
    {
        return _variables.SingleOrDefault(variable => variable.VariableId == variableId).AsOption();
    }

    /// <summary>
    /// Each line binds a command type to the Handle overload whose parameter has that type. A
    /// command type missing from this list has no handler in this session.
    /// </summary>
    private void RegisterCommands()
    {
        RegisterHandler<AddNewChildVariable>(Handle);
        RegisterHandler<AddNewRootVariable>(Handle);
        RegisterHandler<UpdatePollingVariableCollection>(Handle);
        RegisterHandler<AddPollingRootVariables>(Handle);
        RegisterHandler<RemovePollingComponentVariables>(Handle);
        RegisterHandler<UpdateVariablePreparedValue>(Handle);
        RegisterHandler<ForceVariables>(Handle);
        RegisterHandler<UnforceVariables>(Handle);
        RegisterHandler<InitializeForcedVariables>(Handle);
        RegisterHandler<UnforceAllVariables>(Handle);
        RegisterHandler<AddBreakpoints>(Handle);
        RegisterHandler<UpdateDebuggingTask>(Handle);
        RegisterHandler<UpdateDebuggingComponent>(Handle);
        RegisterHandler<RemoveBreakpoints>(Handle);
        RegisterHandler<AddNewVariables>(Handle);
        RegisterHandler<UpdateForcedVariables>(Handle);
        RegisterHandler<RemoveVariables>(Handle);
    }

    private void Handle(UpdatePollingVariableCollection c)
    {
        // The polled list is rebuilt from scratch: every variable that meets the specification
        // becomes polled, and every other variable stops being polled.
        Option<FList<Variable>> variables =
            Some(_variables.Choose<Variable, Variable>(variable =>
                c.PollingSpecification.IsSatisfied(variable) ? Some(variable) : None));

        // Leaves the requested owners that own no polled variable. Example: owners [P, Q] with
        // polled variables owned only by P leaves [Q].
        Option<IEnumerable<Guid>> shouldPolledOwnerVariableUIds = variables
            .Tap(pollingVariables => { _pollingVariableUIds = pollingVariables.Select(v => v.VariableId); })
            .Map(pollingVariables => c.OwnerVariableUIds.Except(pollingVariables.Select(v => v.OwnerUId)));

        shouldPolledOwnerVariableUIds = shouldPolledOwnerVariableUIds.Tap(ownerVariableUIds =>
        {
            ownerVariableUIds.ForEach(ownerUId =>
            {
                // Each remaining owner Guid must be the VariableId of a known variable, otherwise
                // InvalidOperationException is thrown. An event is recorded for each owner left
                // with no polled child.
                Option<Variable> ownerVariables = Some()
                                                   .Map(_ => _variables.SingleOrDefault(
                                                       variable => variable.VariableId == ownerUId)
                                                                ?? throw new InvalidOperationException());
                ownerVariables.Tap(ownerVariable =>
                {
                    RecordEvent(new ChildVariablesNotFound(UniqueId,
                                                           ownerVariable.ComponentUId,
                                                           ownerVariable.VariableId,
                                                           ownerVariable.Hash));
                });
            });
        });

        shouldPolledOwnerVariableUIds.Ignore();
    }

    private void Handle(InitializeForcedVariables c)
    {
        Option<Unit> some = Some();
        // Replaces the forced hashes wholesale. ForcedVariableDiscovered is recorded whenever the
        // new set is non-empty, whatever was forced before, unlike UpdateForcedVariables, which
        // records only on a change from empty.
        some = some.Tap(_ => { _forcedOnDeviceVariableHashes = c.ForcedVariableIds.ToFList(); });
        some = some.Where(_ => !_forcedOnDeviceVariableHashes.IsEmpty);
        some.Tap(_ => { RecordEvent(new ForcedVariableDiscovered()); });
    }

    private void Handle(UnforceAllVariables b)
    {
        Option<Unit> some = Some();
        // The list is empty right after the clear, so AllVariablesUnforced is recorded on every
        // call, even when nothing was forced.
        some = some.Tap(_ => { _forcedOnDeviceVariableHashes = FList<string>.Empty; });
        some = some.Where(_ => _forcedOnDeviceVariableHashes.IsEmpty);
        some.Tap(_ => { RecordEvent(new AllVariablesUnforced()); });
    }

    private void Handle(AddNewChildVariable c)
    {
        // A child variable records its owning variable's Guid as OwnerUId.
        AddNewVariableBy(c.OwnerUId, c.ComponentUId, c.Hash);
    }

    private void Handle(AddNewRootVariable c)
    {
        // A root variable uses its component's Guid as its owner. AddPollingRootVariables depends
        // on this to find roots.
        AddNewVariableBy(c.ComponentUId, c.ComponentUId, c.Hash);
    }

    private void Handle(AddPollingRootVariables c)
    {
        // Roots are the variables whose OwnerUId equals the component Guid. With none,
        // RootVariablesNotFound is recorded and polling is unchanged. Otherwise their IDs are put
        // in front of the polled list.
        Some(_variables.Where(variable => variable.OwnerUId == c.ComponentUId))
           .IfElse(
                rootVariables => rootVariables.IsEmpty,
                _ => { RecordEvent(new RootVariablesNotFound(UniqueId, c.ComponentUId)); },
                rootVariables => { _pollingVariableUIds = _pollingVariableUIds.AddRangeFirst(rootVariables.Select(v => v.VariableId)); });
    }

    private void Handle(RemovePollingComponentVariables c)
    {
        // Stops polling every variable of the component, children included. The variables
        // themselves stay known.
        Option<FList<Variable>> option = Some(_variables.Where(variable => variable.ComponentUId == c.ComponentUId));
        option = option.Tap(componentVariables =>
        {
            _pollingVariableUIds = _pollingVariableUIds.Where(variableId =>
                                                                  componentVariables.All(v => v.VariableId != variableId));
        });

        option.Ignore();
    }

    private void Handle(UpdateVariablePreparedValue c)
    {
        Option<Variable> optionVariable = FindVariableById(c.VariableId);
        // An unknown ID throws. HasAnyVariablesWithPreparedValue runs here, before the list is
        // replaced, so Item2 holds the state before the change.
        Option<(Variable, bool)> variables = optionVariable.ThrowIfNone<InvalidOperationException>()
                                                            .Map(variable => (variable.Prepare(c.Value),
                                                                 HasAnyVariablesWithPreparedValue()));

        // Example: if nothing was prepared and a value is set, both VariableValuePrepared and
        // VariablePreparedValueDiscovered are recorded. If the only prepared value is then set to
        // none, only AllPreparedValuesRemoved is recorded.
        variables = variables.Tap(tuple =>
                                  {
                                      _variables = _variables.Choose<Variable, Variable>(variable =>
                                          variable.VariableId == c.VariableId
                                              ? Some(tuple.Item1)
                                              : Some(variable));
                                  })
                             .If(_ => !c.Value.Equals(None), tuple =>
                                  {
                                      RecordEvent(new VariableValuePrepared(tuple.Item1.VariableId,
                                          tuple.Item1.ComponentUId));
                                  })
                             .If(tuple => !tuple.Item2 && HasAnyVariablesWithPreparedValue(),
                                 _ => { RecordEvent(new VariablePreparedValueDiscovered()); })
                             .If(tuple => tuple.Item2 && !HasAnyVariablesWithPreparedValue(),
                                 _ => { RecordEvent(new AllPreparedValuesRemoved()); });

        variables.Ignore();
    }

    private void Handle(ForceVariables c)
    {
        // Collects the hashes of the requested variables that are not yet forced. An unknown ID
        // throws InvalidOperationException. Whether the forced list was empty is captured before
        // anything is added.
        Option<(FList<string> variableIds, bool variablesWasNotForced)> values =
            Some(c.VariableIds.Aggregate(FList<string>.Empty, (hashes, id) =>
            {
                Option<Variable> option = FindVariableById(id);
                return option.Match(variable =>
                {
                    return _forcedOnDeviceVariableHashes.Contains(variable.Hash)
                        ? hashes
                        : hashes.AddFirst(variable.Hash);
                }, () => throw new InvalidOperationException());
            })).Map(variableIds => (variableIds, _forcedOnDeviceVariableHashes.IsEmpty));

        // ForcedVariableDiscovered is recorded only on the change from nothing forced to something
        // forced. For example, if hB is already forced, forcing A adds hA and records no event.
        values = values.Tap(tuple =>
                       {
                           _forcedOnDeviceVariableHashes =
                               _forcedOnDeviceVariableHashes.AddRangeFirst(tuple.variableIds);
                       })
                       .If(tuple => tuple.variablesWasNotForced &&
                                    !_forcedOnDeviceVariableHashes.IsEmpty,
                           _ =>
                           {
                               RecordEvent(new ForcedVariableDiscovered());
                           });

        values.Ignore();
    }

    private void Handle(UnforceVariables c)
    {
        // Whether anything was forced is captured before the removal. Each requested ID is turned
        // into its variable's hash.
        Option<(bool, FList<string>)> values = (
                !_forcedOnDeviceVariableHashes.IsEmpty,
                c.VariableIds.Aggregate(FList<string>.Empty, (hashes, id) => hashes.AddLast(FindVariableById(id).Unwrap().Hash)))
           .AsOption();

        // Every forced hash that appears in the requested list is dropped. AllVariablesUnforced is
        // recorded only if this empties a list that was non-empty.
        values = values.Tap(tuple =>
                       {
                           _forcedOnDeviceVariableHashes = _forcedOnDeviceVariableHashes.Choose<string, string>(forcedVariableHash =>
                               tuple.Item2.Contains(forcedVariableHash)
                                   ? None
                                   : Some(forcedVariableHash));
                       })
                       .If(tuple => tuple.Item1 && _forcedOnDeviceVariableHashes.IsEmpty,
                           _ => { RecordEvent(new AllVariablesUnforced()); });

        values.Ignore();
    }

    private void Handle(AddBreakpoints c)
    {
        // Prepends the breakpoints without checking for duplicates.
        _breakpoints = _breakpoints.AddRangeFirst(c.Breakpoints);
    }

    private void Handle(UpdateDebuggingTask c)
    {
        _currentDebuggingTask = c.Task;
    }

    private void Handle(UpdateDebuggingComponent c)
    {
        _currentDebuggingComponent = c.Component;
    }

    private void Handle(RemoveBreakpoints c)
    {
        // Removes every stored breakpoint that the command's list contains.
        _breakpoints = _breakpoints.Choose<Breakpoint, Breakpoint>(breakpoint =>
            !c.Breakpoints.Contains(breakpoint)
                ? Some(breakpoint)
                : None);
    }

    private void Handle(AddNewVariables c)
    {
        // A variable is skipped if its ID or its hash already exists in the session. Entries
        // within the same batch are not checked against one another.
        Option<FList<Variable>> addedVariables = Some(c.Variables.Choose<Variable, Variable>(variable =>
            !(HasAnyVariables(variable.VariableId, variable.Hash))
                ? Some(variable)
                : None));

        // New variables go to the end of the list, unlike AddNewVariableBy, which puts them first.
        addedVariables = addedVariables.Tap(variables => { _variables = _variables.AddRangeLast(variables); });

        addedVariables = addedVariables.Tap(variables =>
        {
            // Every variable added here starts out polled.
            _pollingVariableUIds = _pollingVariableUIds.AddRangeFirst(variables.Select(variable => variable.VariableId));
        });

        addedVariables.Ignore();
    }

    private void Handle(UpdateForcedVariables c)
    {
        // The set is replaced by the command's hashes. An event is recorded only when that change
        // moves between empty and non-empty: AllVariablesUnforced for non-empty to empty,
        // ForcedVariableDiscovered for empty to non-empty.
        Some(!_forcedOnDeviceVariableHashes.IsEmpty)
           .Tap(_ => { _forcedOnDeviceVariableHashes = c.ForcedVariableHashes.ToFList(); })
           .If(variablesWasForced => variablesWasForced && _forcedOnDeviceVariableHashes.IsEmpty,
                _ => { RecordEvent(new AllVariablesUnforced()); })
           .If(variablesWasForced => !variablesWasForced && !_forcedOnDeviceVariableHashes.IsEmpty,
                _ => { RecordEvent(new ForcedVariableDiscovered()); });
    }

    private void Handle(RemoveVariables c)
    {
        Option<Unit> some = Some();
        some = some.Tap(_ =>
        {
            // Removes the variables and their polling entries. Forced hashes and breakpoints are
            // left as they are.
            _variables = _variables.Where(variable =>
                !c.VariableIds.Contains(variable.VariableId));
        });

        some.Tap(_ =>
        {
            _pollingVariableUIds = _pollingVariableUIds.Where(pollingId =>
                !c.VariableIds.Contains(pollingId));
        });
    }

    private void AddNewVariableBy(Guid ownerUId, Guid componentUId, string hash)
    {
        // A fresh Guid is checked together with the hash. If the hash is already known, the Where
        // yields none and InvalidOperationException is thrown. Otherwise the variable is put
        // first, without a prepared value, and is polled.
        Option<Guid> some = Some(Guid.NewGuid());
        some = some.Where(variableId => !HasAnyVariables(variableId, hash));
        some = some.ThrowIfNone<InvalidOperationException>();
        some = some.Tap(variableId => { _variables = _variables.AddFirst(new Variable(variableId, ownerUId, componentUId, hash, None)); });
        some = some.Tap(variableId => { _pollingVariableUIds = _pollingVariableUIds.AddFirst(variableId); });

        some.Ignore();
    }

    /// <summary>
    /// Compares hashes ordinally, so hashes that differ only in case count as distinct.
    /// </summary>
    private bool HasAnyVariables(Guid uniqueId, string hash)
    {
        return _variables.Any(variable => variable.VariableId == uniqueId) ||
               _variables.Any(variable => string.Equals(variable.Hash, hash, StringComparison.Ordinal));
    }

    /// <summary>
    /// True when at least one variable holds a prepared value. It is compared before and after a
    /// change to detect transitions.
    /// </summary>
    private bool HasAnyVariablesWithPreparedValue() => _variables.Any(v => !v.PreparedValue.Equals(None));
}

/// <summary>
/// An immutable variable entry. Changing its prepared value produces a new instance through
/// Prepare.
/// </summary>
internal sealed class Variable : ValueObject<Variable>
{
    public Guid VariableId { get; }
    public Guid OwnerUId { get; }
    public Guid ComponentUId { get; }
    public string Hash { get; }
    public Option<PreparedValue> PreparedValue { get; }

    public Variable(Guid uniqueId, Guid ownerUId, Guid componentUId, string hash, Option<PreparedValue> preparedValue)
    {
        VariableId = uniqueId;
        OwnerUId = ownerUId;
        ComponentUId = componentUId;
        Hash = hash;
        PreparedValue = preparedValue;
    }

    /// <summary>
    /// Keeps VariableId, OwnerUId, ComponentUId and Hash, and swaps in only the prepared value.
    /// </summary>
    internal Variable Prepare(Option<PreparedValue> preparedValue) => new(VariableId, OwnerUId, ComponentUId, Hash, preparedValue);

    /// <summary>
    /// Equality includes PreparedValue, so the same variable with a different prepared value is
    /// unequal.
    /// </summary>
    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return VariableId;
        yield return OwnerUId;
        yield return ComponentUId;
        yield return Hash;
        yield return PreparedValue;
    }
}
