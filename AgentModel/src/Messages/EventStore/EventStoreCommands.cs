/*
 * Commands sent to an event store, each naming the stream it acts on, except GetAllSnapshots.
 */
namespace AgentModel.Messages.EventStore
{
    /// <summary>
    /// Empty base, so one handler can accept every event-store command and tell them apart by type.
    /// </summary>
    public abstract class EventStoreCommand
    {
    }

    public sealed class AppendSnapshotToStream : EventStoreCommand
    {
        public string StreamName { get; }
        /// <summary>
        /// Held as object, so any snapshot type can be stored.
        /// </summary>
        public object Snapshot { get; }

        public AppendSnapshotToStream(string streamName, object snapshot)
        {
            StreamName = streamName;
            Snapshot = snapshot;
        }
    }

    public sealed class GetLatestSnapshot : EventStoreCommand
    {
        public string StreamName { get; }

        public GetLatestSnapshot(string streamName) => StreamName = streamName;
    }
    
    /// <summary>
    /// Internal and without fields, so only this assembly can ask for all snapshots.
    /// </summary>
    internal sealed class GetAllSnapshots : EventStoreCommand { }

    public sealed class CreateEventStream : EventStoreCommand
    {
        public string StreamName { get; }

        public CreateEventStream(string streamName) => StreamName = streamName;
    }

    public sealed class RemoveEventStream : EventStoreCommand
    {
        public string StreamName { get; }

        public RemoveEventStream(string streamName) => StreamName = streamName;
    }
}
