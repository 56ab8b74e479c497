/*
 * Runs reads in parallel and writes one at a time, in order, over one worker agent per processor.
 * Send makes a write and Ask makes a read. Both go to the coordinator _self, whose Handle alone
 * touches the state, the queues and the stop request. Handle dispatches work round-robin. Each
 * worker reports back after every job, which lets Handle start the next write or the queued reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Properties;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;
using static FunctionalProgramming.TaskEx;
using static FunctionalProgramming.OptionExtensions;

namespace AgentModel.Implementations
{
    public abstract class ManyReadOneWriteAgent : IReplyAgent
    {
        private readonly Queue<InternalMessage> _writeQueue = new Queue<InternalMessage>();

        private readonly Queue<InternalMessage> _readQueue = new Queue<InternalMessage>();

        private const int MaxReadQueueCount = 100;

        private readonly IAgent<LogMessage> _logAgent;

        private readonly IAgent<InternalMessage> _self;

        /// <summary>
        /// _state.Index picks the worker that gets the next dispatched message.
        /// </summary>
        private readonly List<IAgent<InternalMessage>> _workers;

        /// <summary>
        /// Current operation, the next worker index and, while reading, how many reads are still in
        /// flight.
        /// </summary>
        private State _state;

        private readonly MessageRegistrator _registrator;

        /// <summary>
        /// Queue count recorded the last time the read-queue workload was logged.
        /// </summary>
        private int _readQueueWorkload;

        private readonly ISpecification<MailboxWorkload> _specification;

        /// <summary>
        /// Stop request received while busy; Handle completes it on reaching idle.
        /// </summary>
        private Option<TaskCompletionSource<object>> _stopped;

        protected ManyReadOneWriteAgent(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent = null)
        {
            _logAgent = logAgent;
            _specification = new MailboxWorkloadSpecification(MaxReadQueueCount);
            Name = Agent.NameFromType(this);
            _registrator = new MessageRegistrator(Name);
            _self = Agent.Start<InternalMessage>(Name, Handle, errorHandler.Send, logAgent != null ? new Func<LogMessage, Task>(logAgent.Send) : null);
            _workers = Enumerable
                .Range(0, Environment.ProcessorCount)
                .Select(i => Agent.Start<InternalMessage>($"{Name}/worker{i + 1}",
                    HandlePart, errorHandler.Send, logAgent != null ? new Func<LogMessage, Task>(logAgent.Send) : null, isParallel: true
                ))
                .ToList();
            _registrator.RegisterUnhandledMessageHandler(UnhandledMessage);
        }

        private async Task HandlePart(InternalMessage arg)
        {
            // Reads set the caller's completion source. SendCompleted sits in finally so the
            // coordinator's in-flight count stays right even when a handler throws.
            if (!arg.IsWriting)
            {
                try
                {
                    var tpc = arg.CompletionSource;

                    var result = await _registrator.HandleAsk(arg.Message);

                    tpc.SetResult(result);
                }
                catch (Exception e)
                {
                    arg.CompletionSource.SetException(e);
                }
                finally
                {
                    await SendCompleted();
                }
            }
            else
            {
                try
                {
                    // A failing write still reports completion, and its exception then leaves
                    // HandlePart.
                    await _registrator.Handle(arg.Message);
                }
                finally
                {
                    await SendCompleted();
                }
            }
        }

        /// <summary>
        /// Cases are tried in order, and completed and stopped markers also have IsWriting set, so
        /// they must match before plain writes. A completion while reading only lowers ReadingCount
        /// until the last read finishes. After that, or after a write, one queued write goes first;
        /// otherwise all queued reads go out at once; otherwise the agent turns idle and completes
        /// any pending stop. A completion while idle throws. New writes queue unless the agent is
        /// idle. New reads go straight out when idle, or while reading with no write waiting, so
        /// reads never overtake a queued write.
        /// </summary>
        private Task Handle(InternalMessage arg)
            => arg switch
            {
                { IsWriting: true, IsCompleted: true } or
                { IsWriting: false, IsCompleted: true } =>
                    _state.Operation switch
                    {
                        Operation.Idle => throw new NotSupportedException(),
                        Operation.SendRead when _state.ReadingCount > 1 => Task.CompletedTask
                            .Then(() => _state = State.AsSendRead(_state.Index, _state.ReadingCount - 1))
                            .Ignore(),
                        Operation.SendRead or Operation.SendWrite => Some()
                            .IfElse(_ => _writeQueue.Count > 0,
                                _ => _workers[_state.Index].Send(_writeQueue.Dequeue()).Then(() => _state = State.AsSendWrite(Next(_state.Index))),
                                _ => Some()
                                    .IfElse(_ => _readQueue.Count > 0,
                                        _ => Task
                                             .WhenAll(_readQueue.Select((msg, i) => _workers[(_state.Index + i) % _workers.Count].Send(msg)))
                                             .Then(() => _state = State.AsSendRead((_state.Index + _readQueue.Count) % _workers.Count, _readQueue.Count))
                                             .Then(() => _readQueue.Clear()),
                                        _ => Task.CompletedTask.Then(() => _state = State.AsIdle(_state.Index))
                                             .Then(() => _stopped.Tap(tcs => tcs.SetResult(null)))
                                    )
                            )
                            .Ignore(),
                        _ => throw new NotSupportedException()
                    },

                { IsStopped: true } => Some()
                    .Where(_ => _state.Operation == Operation.Idle)
                    .Tap(_ => arg.CompletionSource.SetResult(null))
                    .IfNone(() => _stopped = arg.CompletionSource)
                    .AsTask(),

                { IsWriting: true } => _state.Operation switch
                {
                    Operation.Idle => _workers[_state.Index].Send(arg).Then(() => _state = State.AsSendWrite(Next(_state.Index))),
                    Operation.SendRead or Operation.SendWrite => Task.CompletedTask.Then(() => _writeQueue.Enqueue(arg)),

                    _ => throw new NotSupportedException()
                },

                _ => _state.Operation switch
                {
                    Operation.Idle => _workers[_state.Index].Send(arg).Then(() => _state = State.AsSendRead(Next(_state.Index), 1)),
                    Operation.SendRead when _writeQueue.Count == 0 => _workers[_state.Index].Send(arg).Then(() => _state = State.AsSendRead(Next(_state.Index), _state.ReadingCount + 1)),
                    _ => _logAgent.AsOption().Tap(logger =>
                        {
                            // Reached while a write runs or waits. With a logger, the current
                            // queue count and the last logged count are logged when the
                            // specification built from MaxReadQueueCount accepts them, and that
                            // count is recorded; then the read is enqueued.
                            Option<MailboxWorkload> mbox = Some(new MailboxWorkload(_readQueue.Count, _readQueueWorkload));
                            return mbox.Where(workload => _specification.IsSatisfied(workload))
                                       .Tap(workload => logger.Send(new LogMessage(Resources.ReadQueueWorkloadMessage, Name, workload.CurrentInputQueueCount)))
                                       .Tap(workload => _readQueueWorkload = workload.CurrentInputQueueCount);
                        })
                        .Then(() => _readQueue.Enqueue(arg))
                }
            };

        /// <summary>
        /// Wraps past the last worker: with 4 workers, Next(3) is 0. Queued reads go to (Index + i)
        /// % count, so starting from Index 1, three reads reach workers 1, 2 and 3, and Index becomes
        /// (1 + 3) % 4 = 0. The queue is cleared only after that step, because the step reads its
        /// Count.
        /// </summary>
        private int Next(int index)
            => (index + 1) % _workers.Count;

        public string Name { get; }

        public Task Send(object message)
            => _self.Send(new InternalMessage(message, true));

        public StopWaiting Stop()
            => new(SingleStep());

        public async Task<TResult> Ask<TResult>(object message)
        {
            // Continuations run asynchronously, so the caller does not resume inline on the worker
            // that sets the result. The result is cast to TResult, so a handler returning another
            // type fails here.
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            await _self.Send(new InternalMessage(message, false, tcs));

            return (TResult)await tcs.Task;
        }

        protected void RegisterHandler<TMessage>(Func<TMessage, Task> handle)
            => _registrator.RegisterHandler(handle);

        protected void RegisterHandler<TMessage>(Action<TMessage> handle)
            => _registrator.RegisterHandler(handle);

        protected void RegisterAskHandler<TMessage, TResult>(Func<TMessage, TResult> handle)
            => _registrator.RegisterAskHandler(handle);

        protected void RegisterAskHandler<TMessage, TResult>(Func<TMessage, Task<TResult>> handle)
            => _registrator.RegisterAskHandler(handle);

        /// <summary>
        /// Default rethrows; subclasses may override it to treat unregistered messages differently.
        /// </summary>
        protected virtual Task UnhandledMessage(UnhandledMessageException exception) => throw exception;

        private async Task SendCompleted()
        {
            try
            {
                // AgentWasStoppedException is swallowed, so a completion sent after the
                // coordinator stopped is dropped.
                await _self.Send(InternalMessage.AsCompleted());
            }
            catch (AgentWasStoppedException)
            {
            }
        }

        /// <summary>
        /// Waits until Handle reaches idle with no job in flight, then stops the coordinator, then
        /// all workers together.
        /// </summary>
        private async Task SingleStep()
        {
            var tcs = new TaskCompletionSource<object>();

            await _self.Send(InternalMessage.AsStopped(tcs));

            await tcs.Task;
            await _self.Stop().CompletionTask;

            await Task.WhenAll(_workers.Select(item => item.Stop().CompletionTask));
        }

        /// <summary>
        /// Coordinator message: a user read or write, a worker completion, or a stop request. Reads
        /// and stop requests carry a completion source.
        /// </summary>
        private readonly struct InternalMessage
        {
            internal TaskCompletionSource<object> CompletionSource { get; }

            internal object Message { get; }

            internal bool IsWriting { get; }

            internal bool IsCompleted { get; }

            internal bool IsStopped { get; }

            internal InternalMessage(object message, bool isWriting, TaskCompletionSource<object> completionSource = null, bool isCompleted = false, bool isStopped = false)
            {
                CompletionSource = completionSource;
                Message = message;
                IsWriting = isWriting;
                IsStopped = isStopped;
                IsCompleted = isCompleted;
            }

            internal static InternalMessage AsCompleted() => new(null, true, null, true);

            internal static InternalMessage AsStopped(TaskCompletionSource<object> tcs) => new(null, true, tcs, isStopped: true);
        }
    }
}
