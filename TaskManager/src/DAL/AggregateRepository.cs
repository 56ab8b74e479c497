/*
 * Base of the plug-in's repositories: keeps the state (an immutable snapshot) of each aggregate by
 * id. A change runs on an aggregate built from the stored state; only a change that succeeds
 * replaces the state, and its recorded events are handed back. Reads build a fresh aggregate from
 * the stored state, so what a reader holds never changes under it.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using TaskManager.Application;
using TaskManager.Application.Messages;

namespace TaskManager.DAL;

internal abstract class AggregateRepository<TAggregate, TSnapshot> : RepositoryAgent<TAggregate, Guid>
    where TAggregate : AggregateRoot<Guid>
{
    private readonly Dictionary<Guid, TSnapshot> _states = new();
    private readonly Func<TSnapshot, TAggregate> _create;
    private readonly Func<TAggregate, TSnapshot> _snapshot;
    private readonly Func<TSnapshot, Guid> _uniqueId;

    protected AggregateRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        Func<TSnapshot, TAggregate> create, Func<TAggregate, TSnapshot> snapshot, Func<TSnapshot, Guid> uniqueId)
        : base(errorHandler, logAgent)
    {
        _create = create;
        _snapshot = snapshot;
        _uniqueId = uniqueId;

        RegisterHandler<StoreAggregate<TSnapshot>>(c =>
        {
            _states[_uniqueId(c.Snapshot)] = c.Snapshot;
            return c.OnStored();
        });
        RegisterHandler<RemoveAggregate>(c =>
        {
            _states.Remove(c.UniqueId);
            return c.OnRemoved();
        });
        RegisterHandler<ClearAggregates>(c =>
        {
            _states.Clear();
            return c.OnCleared();
        });
        RegisterHandler<UpdateAggregate<TAggregate>>(Handle);
        RegisterAskHandler<LoadAggregate, TAggregate?>(q => _states.TryGetValue(q.UniqueId, out var state) ? _create(state) : null);
        RegisterAskHandler<LoadAllAggregates, ImmutableArray<TAggregate>>(_ => [.. _states.Values.Select(_create)]);
    }

    protected abstract string NotFoundText { get; }

    private Task Handle(UpdateAggregate<TAggregate> c)
    {
        if (!_states.TryGetValue(c.UniqueId, out var state))
            return c.OnUpdated(new UpdateResult<TAggregate>(new InvalidOperationException(string.Format(NotFoundText, c.UniqueId)), null));

        var aggregate = _create(state);
        var result = Prelude.TryCatch(() => c.Change(aggregate)).Bind(r => r);
        if (result.IsFailed)
            return c.OnUpdated(new UpdateResult<TAggregate>(result.Error, null));

        _states[c.UniqueId] = _snapshot(aggregate);
        return c.OnUpdated(new UpdateResult<TAggregate>(aggregate.GetRecordedEvents().ToImmutableArray(), aggregate));
    }
}
