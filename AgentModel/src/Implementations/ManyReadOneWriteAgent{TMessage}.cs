/*
 * Runs a message agent in which Ask requests are treated as reads that may run in parallel across
 * one worker per processor, while Send messages are writes that run one at a time. A serial
 * coordinator agent receives every request, picks a worker in round-robin order and keeps the
 * current mode in _state. Requests that cannot start yet wait in a read queue or a write queue.
 * Each worker reports back with a completion signal, and the coordinator then drains the queues,
 * writes first. A stop request waits until the coordinator is idle, then stops the coordinator and
 * all workers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Properties;
using FunctionalProgramming;

namespace AgentModel.Implementations;

public abstract class ManyReadOneWriteAgent<TMessage> : IReplyAgent<TMessage>
{
    private readonly IAgent<LogMessage>? _logAgent;
    /// <summary>
    /// Threshold handed to the workload specification that decides when a growing read backlog is
    /// logged.
    /// </summary>
    private const int MaxReadQueueCount = 100;
    private readonly Queue<InternalMessage> _writeQueue = new();
    private readonly Queue<InternalMessage> _readQueue = new();
    private readonly IAgent<InternalMessage> _self;
    private readonly List<IAgent<InternalMessage>> _workers;
    /// <summary>
    /// Starts as default, which is Idle at worker 0; Index is the worker that receives the next
    /// directly dispatched message.
    /// </summary>
    private State _state;
    private readonly MessageRegistrator<TMessage> _registrator;
    private readonly ISpecification<MailboxWorkload> _specification;
    /// <summary>
    /// Read-queue length at the last logged warning, fed back into the specification together with
    /// the current length.
    /// </summary>
    private int _readQueueWorkload;
    /// <summary>
    /// Holds the stop request that arrived while work was in flight, and is completed once the
    /// coordinator returns to Idle.
    /// </summary>
    private Option<TaskCompletionSource<object?>> _stopped;

    protected ManyReadOneWriteAgent(IAgent<Exception> errorHandler, IAgent<LogMessage>? logAgent = null)
    {
        _logAgent = logAgent;
        _specification = new MailboxWorkloadSpecification(MaxReadQueueCount);
        Name = Agent.NameFromType(this);

        _registrator = new MessageRegistrator<TMessage>(Name);
        // Coordinator agent: it is started without isParallel, so Handle is the single place where
        // _state and both queues are changed.
        _self = Agent.Start<InternalMessage>(Name, Handle,
            errorHandler.Send,
            logAgent != null ? logAgent.Send : null);
        
        // Workers are started with isParallel, so reads dispatched to the same worker can still
        // overlap.
        _workers = Enumerable.Range(0, Environment.ProcessorCount)
            .Select(i => Agent.Start<InternalMessage>(Name + "/worker" + (i + 1),
                HandlePart, errorHandler.Send,
                logAgent != null ? logAgent.Send : null,
                isParallel: true))
            .ToList();
        
        // Messages with no registered handler go to UnhandledMessage, which rethrows unless a
        // subclass overrides it.
        _registrator.RegisterUnhandledMessageHandler(UnhandledMessage);
    }

    /// <summary>
    /// Runs on a worker. A read completes the caller's Ask source with the result or the exception.
    /// A write lets exceptions reach the worker's error handler. Either way the finally block
    /// reports completion, so the coordinator's counters never stall.
    /// </summary>
    private async Task HandlePart(InternalMessage arg)
    {
        if (!arg.IsWriting)
        {
            try
            {
                var tcs = arg.CompletionSource;
                var result = await _registrator.HandleAsk(arg.Message);
                tcs.SetResult(result);
            }
            catch (Exception exception)
            {
                arg.CompletionSource.SetException(exception);
            }
            finally
            {
                await HandleCompleted();
            }
        }
        else
        {
            try
            {
                await _registrator.Handle(arg.Message);
            }
            finally
            {
                await HandleCompleted();
            }
        }
    }

    /// <summary>
    /// Completion and stop signals are checked before the message kind, so their IsWriting value
    /// has no effect. Only real reads and writes take the read or write branch.
    /// </summary>
    private Task Handle(InternalMessage arg)
    {
        Task result;
        if (!arg.IsWriting)
        {
            if (arg.IsCompleted)
                result = Handle1();
            else if (arg.IsStopped)
                result = Handle3();
            else
                result = IdleOrReadHandle(arg);
        }
        else if (arg.IsCompleted)
            result = Handle1();
        else if (arg.IsStopped)
            result = Handle3();
        else
            result = Handle4(arg);
        return result;
        
        Task Handle1()
        {
            switch (_state.Operation)
            {
                // A completion while Idle means no work was in flight, so it is treated as an
                // invalid state.
                case Operation.Idle: throw new NotSupportedException();
                case Operation.SendRead:
                    // With several reads still running, one finished read only lowers the count.
                    // For example, SendRead with count 3 becomes count 2 at the same Index.
                    return _state.ReadingCount > 1
                        ? Task.CompletedTask.Then(() => _state = State.AsSendRead(_state.Index,
                            _state.ReadingCount - 1)).Ignore()
                        : Completed();
                case Operation.SendWrite:
                    return Completed();
                default: throw new NotSupportedException();
            }

            // Runs when the last in-flight read or the single write finishes. One queued write
            // goes out first. Otherwise every queued read is sent at once. Otherwise the agent
            // turns Idle and releases a waiting stop.
            Task Completed()
            {
                return Prelude.Some().IfElse(_ => _writeQueue.Count > 0,
                    _ => _workers[_state.Index]
                        .Send(_writeQueue.Dequeue())
                        .Then(() => _state = State.AsSendWrite(Next(_state.Index))),
                    _ => Prelude.Some().IfElse(_ => _readQueue.Count > 0,
                            _ => Task.WhenAll(_readQueue.Select((msg, i) =>
                                    _workers[Next(_state.Index + i)].Send(msg)))
                                .Then(() => _state = State.AsSendRead((_state.Index + _readQueue.Count) % _workers.Count, _readQueue.Count))
                                .Then(() => _readQueue.Clear()),
                            _ => Task.CompletedTask.Then(() => _state = State.AsIdle(_state.Index))
                                .Then(() => _stopped.Tap(tcs => tcs.SetResult(null)))))
                    .Ignore();
            }
        }

        // If Idle, the stop request is confirmed at once. Otherwise it is parked in _stopped until
        // Completed reaches Idle.
        Task Handle3()
        {
            return Prelude.Some()
                .Where(_ => _state.Operation == Operation.Idle)
                .Tap(_ => arg.CompletionSource.SetResult(null))
                .IfNone(() => _stopped = arg.CompletionSource)
                .AsTask();
        }

        Task IdleOrReadHandle(InternalMessage message)
        {
            switch (_state.Operation)
            {
                case Operation.Idle:
                    return _workers[_state.Index].Send(message).Then(() => _state = State.AsSendRead(Next(_state.Index), 1));
                // A new read joins running reads only while no write is waiting. Once a write is
                // queued, later reads queue behind it, so writes are not held off forever.
                case Operation.SendRead when _writeQueue.Count == 0:
                    return _workers[_state.Index].Send(message)
                        .Then(() => _state = State.AsSendRead(Next(_state.Index), _state.ReadingCount + 1));
                // Reads arriving during a write, or behind a queued write, are queued. When a log
                // agent exists and the specification accepts the workload, a warning with the
                // queue length is logged and that length is remembered.
                default:
                    return _logAgent.AsOption()
                        .Tap(logger => {
                            return Prelude.Some(new MailboxWorkload(_readQueue.Count, _readQueueWorkload))
                                .Where(workload => _specification.IsSatisfied(workload))
                                .Tap(workload => logger.Send(new LogMessage(
                                    Resources.ReadQueueWorkloadMessage,
                                    Name,
                                    workload.CurrentInputQueueCount)))
                                .Tap(workload => _readQueueWorkload = workload.CurrentInputQueueCount);
                        })
                        .Then(() => _readQueue.Enqueue(message));
            }
        }

        Task Handle4(InternalMessage message)
        {
            switch (_state.Operation)
            {
                case Operation.Idle:
                    return _workers[_state.Index].Send(message)
                        .Then(() => _state = State.AsSendWrite(Next(_state.Index)));
                // Any work in flight makes a write wait, so a write never overlaps a read or
                // another write.
                case Operation.SendRead:
                case Operation.SendWrite:
                    return Task.CompletedTask.Then(() => _writeQueue.Enqueue(message));
                default: throw new NotSupportedException();
            }
        }
    }

    private int Next(int index)
    {
        return (index + 1) % _workers.Count;
    }

    public string Name { get; }

    public Task Send(TMessage message)
    {
        return _self.Send(new InternalMessage(message, true));
    }
    
    public StopWaiting Stop()
    {
        return new StopWaiting(StopImpl());
    }

    public async Task<TResult> Ask<TResult>(TMessage message)
    {
        // Runs continuations asynchronously, so the caller's code after Ask does not run inline on
        // the worker thread that sets the result.
        var tcs = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        await _self.Send(new InternalMessage(message, false, tcs));
        // The handler result is boxed as object, so a TResult that does not match the handler's
        // return type fails here with a cast exception.
        return (TResult)(await tcs.Task)!;
    }

    protected void RegisterHandler<TMsg>(Func<TMsg, Task> handle) where TMsg : TMessage
    {
        _registrator.RegisterHandler(handle);
    }

    protected void RegisterHandler<TMsg>(Action<TMsg> handle) where TMsg : TMessage
    {
        _registrator.RegisterHandler(handle);
    }

    protected void RegisterAskHandler<TMsg, TResult>(Func<TMsg, TResult> handle) where TMsg : TMessage
    {
        _registrator.RegisterAskHandler(handle);    
    }

    protected void RegisterAskHandler<TMsg, TResult>(Func<TMsg, Task<TResult>> handle) where TMsg : TMessage
    {
        _registrator.RegisterAskHandler(handle);
    }

    protected virtual Task UnhandledMessage(UnhandledMessageException exception)
    {
        throw exception;
    }
    
    /// <summary>
    /// Completions that arrive after the coordinator has stopped are dropped instead of faulting
    /// the worker.
    /// </summary>
    private async Task HandleCompleted()
    {
        try
        {
            await _self.Send(InternalMessage.AsCompleted());
        }
        catch (AgentWasStoppedException) { }
    }

    /// <summary>
    /// Order matters: wait for Idle through the stop signal, then stop the coordinator, then the
    /// workers, so no queued work is lost while workers shut down.
    /// </summary>
    private async Task StopImpl()
    {
        var tcs = new TaskCompletionSource<object?>();
        await _self.Send(InternalMessage.AsStopped(tcs));
        await tcs.Task;
        await _self.Stop().CompletionTask;
        await Task.WhenAll(_workers.Select(item => item.Stop().CompletionTask));
    }

    internal readonly struct InternalMessage
    {
        internal TaskCompletionSource<object?>? CompletionSource { get; }
        internal TMessage Message { get; }
        internal bool IsWriting { get; }
        internal bool IsCompleted { get; }
        internal bool IsStopped { get; }

        internal InternalMessage(TMessage message, bool isWriting,
            TaskCompletionSource<object?>? completionSource = null,
            bool isCompleted = false,
            bool isStopped = false)
        {
            CompletionSource = completionSource;
            Message = message;
            IsWriting = isWriting;
            IsCompleted = isCompleted;
            IsStopped = isStopped;
        }

        /// <summary>
        /// Signals carry no real payload; Message is default and only the flag is read.
        /// </summary>
        internal static InternalMessage AsCompleted()
        {
            return new InternalMessage(default!, true, isCompleted: true);
        }

        internal static InternalMessage AsStopped(TaskCompletionSource<object?> tcs)
        {
            return new InternalMessage(default!, true, tcs, isStopped: true);
        }
    }
}

internal readonly struct State
{
    internal Operation Operation { get; }
    internal int ReadingCount { get; }
    public int Index { get; }

    /// <summary>
    /// ReadingCount is -1 for Idle and SendWrite, and holds the number of in-flight reads only in
    /// SendRead.
    /// </summary>
    private State(Operation operation, int index, int readingCount = -1)
    {
        Operation = operation;
        Index = index;
        ReadingCount = readingCount;
    }

    internal static State AsSendWrite(int currentIndex) => new(Operation.SendWrite, currentIndex);

    internal static State AsSendRead(int currentIndex, int readingCount) =>
        new(Operation.SendRead, currentIndex, readingCount);

    internal static State AsIdle(int currentIndex) => new(Operation.Idle, currentIndex);
}
