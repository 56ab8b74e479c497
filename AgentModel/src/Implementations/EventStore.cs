/*
 * Keeps snapshots in named in-memory streams, driven by commands registered with the reply agent
 * base: create, append and remove streams, and ask for one stream's latest snapshot or for every
 * snapshot. Appending needs the stream to exist. A positive capacity makes each stream a sliding
 * window that drops its oldest snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgentModel.Contract;
using AgentModel.Messages.EventStore;

namespace AgentModel.Implementations;

internal class EventStore : BaseReplyAgent<EventStoreCommand>, IEventStore
{
    private readonly Dictionary<string, EventStream> _streams;

    /// <summary>
    /// Zero or negative, such as the default -1, means streams grow without limit.
    /// </summary>
    private readonly int _streamCapacity;

    internal EventStore(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, int snapshotCapacity = -1) : base(errorHandler, logAgent)
    {
        _streams = new Dictionary<string, EventStream>();
        _streamCapacity = snapshotCapacity;
        RegisterHandler<AppendSnapshotToStream>(Handle);
        RegisterAskHandler<GetLatestSnapshot, object>(Handle);
        RegisterHandler<CreateEventStream>(Handle);
        RegisterAskHandler<GetAllSnapshots, IEnumerable<object>>(Handle);
        RegisterHandler<RemoveEventStream>(Handle);
    }

    private void Handle(RemoveEventStream c)
    {
        _streams.Remove(c.StreamName);
    }

    /// <summary>
    /// Flattens all streams in dictionary order and copies the result to an array, so later appends
    /// do not change what the caller received.
    /// </summary>
    private IEnumerable<object> Handle(GetAllSnapshots arg)
        => _streams.Values.SelectMany(item => item.Items).OfType<SnapshotWrapper>().Select(item => item.Snapshot).ToArray();

    private void Handle(CreateEventStream c)
    {
        var stream = new EventStream(c.StreamName);
        // Add throws for a name that already exists, so creating the same stream twice fails.
        _streams.Add(c.StreamName, stream);
    }

    private object Handle(GetLatestSnapshot c)
    {
        if (!_streams.TryGetValue(c.StreamName, out var stream))
        {
            // An unknown stream gives null, the same as a stream with no snapshots yet.
            return null;
        }

        return stream.Items.OfType<SnapshotWrapper>().LastOrDefault()?.Snapshot;
    }

    private void Handle(AppendSnapshotToStream c)
    {
        if (!_streams.TryGetValue(c.StreamName, out var stream))
        {
            throw new EventStreamNotCreatedException(c.StreamName);
        }

        // With capacity 3 and 3 items, 3 + 1 > 3 removes index 0 before the add, so the count
        // stays at 3.
        if (_streamCapacity > 0 && stream.Items.Count + 1 > _streamCapacity)
        {
            stream.Items.RemoveAt(0);
        }

        stream.Items.Add(new SnapshotWrapper(c.Snapshot));
    }

    private sealed class EventStream
    {
        internal EventStream(string name, int streamCapacity = -1)
        {
            Name = name;
            Items = streamCapacity > 0 ? new List<object>(streamCapacity) : new List<object>();
        }

        internal string Name { get; }

        internal List<object> Items { get; }
    }

    private sealed class SnapshotWrapper
    {
        internal SnapshotWrapper(object snapshot)
        {
            Snapshot = snapshot;
        }

        internal object Snapshot { get; }
    }
}
