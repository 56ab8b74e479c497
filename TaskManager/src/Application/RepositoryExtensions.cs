/*
 * The calls the services make on the repositories and the event store, as tasks: a write's
 * callback only completes the task, so the caller goes on outside the repository's write and may
 * use the repository again. The event store keeps, per task, the state last read from or written
 * to its file (one snapshot per stream).
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using FunctionalProgramming;
using TaskManager.Application.Domain.Task;
using TaskManager.Application.Messages;

namespace TaskManager.Application;

public static class RepositoryExtensions
{
    public static async Task<TAggregate?> Load<TAggregate>(this IRepositoryAgent<TAggregate> repository, Guid uniqueId)
        where TAggregate : class =>
        await repository.Ask(new LoadAggregate(uniqueId));

    public static Task<ImmutableArray<TAggregate>> LoadAll<TAggregate>(this IRepositoryAgent<TAggregate> repository) =>
        repository.Ask<ImmutableArray<TAggregate>>(new LoadAllAggregates());

    public static Task Store<TAggregate, TSnapshot>(this IRepositoryAgent<TAggregate> repository, TSnapshot snapshot) =>
        Write<Unit>(done => repository.Send(new StoreAggregate<TSnapshot>(snapshot, () => done(Unit.Default))));

    public static Task Remove<TAggregate>(this IRepositoryAgent<TAggregate> repository, Guid uniqueId) =>
        Write<Unit>(done => repository.Send(new RemoveAggregate(uniqueId, () => done(Unit.Default))));

    public static Task Clear<TAggregate>(this IRepositoryAgent<TAggregate> repository) =>
        Write<Unit>(done => repository.Send(new ClearAggregates(() => done(Unit.Default))));

    public static Task<UpdateResult<TAggregate>> Update<TAggregate>(this IRepositoryAgent<TAggregate> repository, Guid uniqueId,
        Func<TAggregate, Result<Unit>> change) where TAggregate : class =>
        Write<UpdateResult<TAggregate>>(done => repository.Send(new UpdateAggregate<TAggregate>(uniqueId, change, done)));

    /// <summary>
    /// The name of the event-store stream of a task.
    /// </summary>
    public static string StreamOf(Guid taskUId) => $"task:{taskUId}";

    /// <summary>
    /// Keeps the state of the task as its saved state (the stream is made anew, so it holds that
    /// one state).
    /// </summary>
    public static async Task KeepSaved(this IEventStore eventStore, TaskSnapshot task)
    {
        var stream = StreamOf(task.UniqueId);
        await eventStore.Send(new RemoveEventStream(stream));
        await eventStore.Send(new CreateEventStream(stream));
        await eventStore.Send(new AppendSnapshotToStream(stream, task));
    }

    /// <summary>
    /// The saved state of the task; None when it was never read from or written to a file.
    /// </summary>
    public static async Task<Option<TaskSnapshot>> LoadSaved(this IEventStore eventStore, Guid taskUId) =>
        await eventStore.Ask<object>(new GetLatestSnapshot(StreamOf(taskUId))) is TaskSnapshot saved
            ? saved
            : Prelude.None;

    public static Task ForgetSaved(this IEventStore eventStore, Guid taskUId) =>
        eventStore.Send(new RemoveEventStream(StreamOf(taskUId)));

    private static async Task<T> Write<T>(Func<Func<T, Task>, Task> send)
    {
        var written = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await send(result =>
        {
            written.TrySetResult(result);
            return Task.CompletedTask;
        });
        return await written.Task;
    }
}
