/*
 * Forwards messages to a runner only after the earlier messages they depend on have finished. A
 * message without correlation ids waits for every outstanding message. A message with ids waits
 * for the global messages and for earlier messages sharing any of its ids. Each forwarded message
 * is then recorded as a waiter on its completion source, either in the global list or once per id.
 * When a lifetime is set, a time-to-live manager regularly scans the uncompleted waiters of both
 * lists; each waiter carries a deadline and a callback that logs its drop.
 */
using System.Collections.Immutable;
using AgentModel.Contract;
using AgentModel.Messages;
using AgentModel.Properties;
using FunctionalProgramming;

namespace AgentModel.Implementations;

internal sealed class Aggregator : IAgent<MessageWithCompletion>
{
    private readonly IAgent<RunnerMessage> _runner;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly int _messageLifeTime;
    private readonly Option<TimeProvider> _timeProvider;

    /// <summary>
    /// Waiters of messages sent without correlation ids; always read with Volatile.Read and
    /// replaced through Interlocked or FListInterlocked, because Send and the lifetime manager
    /// touch it concurrently.
    /// </summary>
    private FList<CompletionWaiting> _globalWaiters = FList.Empty;
    /// <summary>
    /// One entry per id of each pending message, so a message with two ids appears twice, sharing
    /// one waiting record.
    /// </summary>
    private FList<CorrelationCompletionWaiting> _correlationsIdWaiters = FList.Empty;

    public Aggregator(IAgent<RunnerMessage> runner, IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, int messageLifeTime = -1)
    {
        _runner = runner;
        _logAgent = logAgent;
        _messageLifeTime = messageLifeTime;

        // A negative lifetime, the default, disables dropping: no timer or manager is started and
        // _timeProvider stays empty.
        if (messageLifeTime >= 0)
        {
            // The tick period is a third of the lifetime, capped at one second: 600 ms gives 200
            // ms, and 9000 ms gives 1000 ms.
            var provider = new TimeProvider(Math.Min(messageLifeTime / 3, 1_000));

            TimeToLiveManager<CompletionWaiting>.Start(errorHandler, () => Task.CompletedTask.Then(() => Volatile.Read(ref _globalWaiters)
                .AddRangeFirst(Volatile.Read(ref _correlationsIdWaiters).Select(item => item.Waiting))
                .Where(item => !item.CompletionSource.Task.IsCompleted).ToFList()), provider);

            _timeProvider = provider;
        }
    }

    public string Name => Agent.NameFromType(this);

    public Task Send(MessageWithCompletion message)
    {
        return Prelude.Some(message.GetCorrelationIds?.Invoke(message.RunnerMessage.OriginalMessage) ?? ImmutableArray<Guid>.Empty)
            .Tap(correlationIds =>
            {
                // Without ids, the message waits on both lists, and the global list is reset once
                // its waiters finish; with ids, it waits on global waiters first, then only on
                // entries whose id matches one of its own.
                Task waitPrevious = correlationIds.IsEmpty
                    ? Task.WhenAll(WaitCompletionCommands(Volatile.Read(ref _correlationsIdWaiters).Select(w => w.Waiting)),
                        WaitCompletionCommands(Volatile.Read(ref _globalWaiters))
                            .Then(() => Interlocked.Exchange(ref _globalWaiters, FList.Empty)))
                    : WaitCompletionCommands(Volatile.Read(ref _globalWaiters))
                        .Then(() => Volatile.Read(ref _correlationsIdWaiters).Choose(pair =>
                            correlationIds.Any(uid => uid == pair.CorrelationId)
                                ? Prelude.Some(pair.Waiting)
                                : (Option<CompletionWaiting>)Prelude.None))
                        .Then(waiters => Prelude.Some().Where(_ => !waiters.IsEmpty).Tap(_ =>
                            Task.WhenAll(waiters.Select(item => item.CompletionSource.Task))));

                // The deadline is the current tick count plus the time to live, and the message
                // reaches the runner only after it is registered.
                return waitPrevious.Then(() => Prelude.Some(GetMessageTimeToLive(message))
                    .Map(ttl => new CompletionWaiting(message.Header.CompletionSource, Environment.TickCount64 + ttl,
                        message.RunnerMessage.OriginalMessage,
                        () => _logAgent.Send(new LogMessage(Resources.DroppedMessage,
                            message.RunnerMessage.OriginalMessage, ttl))))
                    .IfElse(a => correlationIds.IsEmpty, waiting =>
                        FListInterlocked.Update(ref _globalWaiters, (list, arg) => list.AddFirst(arg), waiting), waiting =>
                    {
                        // Each per-id entry removes itself when the message's completion source
                        // finishes, so later messages with that id wait only on running ones.
                        correlationIds.ForEach(uid => Prelude.Some(new CorrelationCompletionWaiting(uid, waiting))
                            .Tap(pair =>
                            {
                                waiting.CompletionSource.Task.ContinueWith(a =>
                                    FListInterlocked.Update(ref _correlationsIdWaiters, (list, arg) => list.Remove(arg),
                                        pair));
                            })
                            .Tap(pair =>
                            {
                                FListInterlocked.Update(ref _correlationsIdWaiters, (list, arg) =>
                                    list.AddFirst(arg), pair);
                            }));
                    }).Tap(a => _runner.Send(message.RunnerMessage)));
            });
    }

    public StopWaiting Stop()
    {
        _timeProvider.Tap(provider => provider.Dispose());
        return _runner.Stop();
    }

    /// <summary>
    /// An empty or absent list means nothing to wait for; otherwise the result finishes when every
    /// waiter's completion task has.
    /// </summary>
    private static Task WaitCompletionCommands(Option<FList<CompletionWaiting>> list)
    {
        var copy = list.Where(waiters => !waiters.IsEmpty);
        return copy.Tap(waiters => Task.WhenAll(waiters.Select(item => item.CompletionSource.Task)));
    }

    /// <summary>
    /// A non-negative TimeToLive on the message wins; -1 on the message with 5000 here gives 5000.
    /// </summary>
    private int GetMessageTimeToLive(MessageWithCompletion message)
    {
        return message.TimeToLive >= 0 ? message.TimeToLive : _messageLifeTime;
    }
}
