/*
 * Keeps a weak map from handler objects to typed delegates and dispatches wrapped domain events
 * along a chain of those handlers. Send takes a DomainEventWrapper and walks the chain from the
 * wrapper's handler through Next. For each handler whose delegate type matches the event's runtime
 * type, it either runs the delegate inline and awaits it, for transactional handlers, or posts an
 * InvokeFunc to its own agent, whose registrator calls the delegate later. A TestEvent wrapping a
 * DomainEventWrapper goes through the same steps, but each queued call gets its own completion
 * source, and the test's Completion finishes once all of them have. Failures are sent to the error
 * agent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Properties;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace AgentModel
{
    internal class DomainHandlers : IAgent<DomainEvent>, IDomainHandlers
    {
        private readonly IAgent<Exception> _errorHandler;
        /// <summary>
        /// Keys are held weakly, so once a handler object is no longer referenced elsewhere its
        /// entry vanishes, dispatch skips it silently, and HandlerCount drops.
        /// </summary>
        private readonly ConditionalWeakTable<DomainEventHandler, Delegate> _domainEventHandlers;
        private readonly IAgent<DomainEvent> _self;

        private readonly MessageRegistrator _registrator;

        /// <summary>
        /// Counts live entries by enumerating the whole table, so the cost grows with the number of
        /// handlers.
        /// </summary>
        internal int HandlerCount => _domainEventHandlers.Count();

        public string Name => _self.Name;

        public delegate Task HandleDelegate<in TEvent>(TEvent @event) where TEvent : DomainEvent;

        /// <summary>
        /// Queue message that carries an event and the delegate to run on it; it is itself a
        /// DomainEvent so it can travel through the same agent as ordinary events.
        /// </summary>
        private class InvokeFunc : DomainEvent
        {
            internal Delegate Func { get; }
            internal DomainEvent Event { get; }

            internal InvokeFunc(DomainEvent @event, Delegate func)
            {
                Func = func;
                Event = @event;
            }
        }

        private class InvokeTestFunc : InvokeFunc
        {
            internal TaskCompletionSource CompletionSource { get; }

            internal InvokeTestFunc(DomainEvent @event, Delegate func, TaskCompletionSource completionSource) : base(@event, func)
            {
                CompletionSource = completionSource;
            }
        }

        public sealed class TestEvent : DomainEvent
        {
            internal TaskCompletionSource CompletionSource { get; }
            internal DomainEvent OriginalEvent { get; }
            public Task Completion => CompletionSource.Task;

            public TestEvent(DomainEvent originalEvent)
            {
                OriginalEvent = originalEvent;
                // Continuations run asynchronously so code awaiting Completion does not run inline
                // on whichever thread calls TrySetResult, such as the agent's processing loop.
                CompletionSource = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        internal DomainHandlers(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            MessageRegistrator? messageRegistrator = null,
            IAgent<DomainEvent>? self = null)
        {
            _errorHandler = errorHandler;
            _domainEventHandlers = new ConditionalWeakTable<DomainEventHandler, Delegate>();
            var name = Agent.NameFromType(this);
            // By default both the registrator and the agent are named from the runtime type, and
            // the default agent feeds every message it receives into the registrator and routes
            // its errors and logs to the given agents.
            _registrator = messageRegistrator ?? new MessageRegistrator(name);
            _self = self ?? Agent.Start<DomainEvent>(
                name,
                ev => _registrator.Handle(ev),
                errorHandler.Send,
                logAgent.Send);

            // InvokeTestFunc derives from InvokeFunc but has its own registration, so Handle can
            // set its completion source after the delegate runs.
            _registrator.RegisterHandler<InvokeTestFunc>(
                c => Handle(c));

            _registrator.RegisterHandler<InvokeFunc>(
                c => HandleEvent(c.Event, c.Func));
        }

        public DomainEventHandler RegisterHandler<TEvent>(Func<TEvent, Task> handle)
            where TEvent : DomainEvent
        {
            var handler = CreateDomainEventHandler();
            // Add throws if the key already exists, but every registration creates a fresh
            // handler, so no duplicates arise; the TEvent argument of this delegate is what
            // GetHandlers later compares with the event's runtime type.
            _domainEventHandlers.Add(handler, new HandleDelegate<TEvent>(handle));

            return handler;
        }

        public DomainEventHandler RegisterTransactionalHandler<TEvent>(Func<TEvent, Task> handle)
            where TEvent : DomainEvent
        {
            var handler = CreateTransactionalDomainEventHandler();
            _domainEventHandlers.Add(handler, new HandleDelegate<TEvent>(handle));

            return handler;
        }

        public DomainEventHandler RegisterHandler<TEvent>(IDomainEventHandler<TEvent> eventHandler)
            where TEvent : DomainEvent
        {
            var handler = CreateDomainEventHandler();
            _domainEventHandlers.Add(handler, new HandleDelegate<TEvent>(eventHandler.Handle));

            return handler;
        }

        public DomainEventHandler RegisterTransactionalHandler<TEvent>(IDomainEventHandler<TEvent> eventHandler)
            where TEvent : DomainEvent
        {
            var handler = CreateTransactionalDomainEventHandler();
            _domainEventHandlers.Add(handler, new HandleDelegate<TEvent>(eventHandler.Handle));

            return handler;
        }

        public DomainEventHandler RegisterHandler<TEvent>(Action<TEvent> handle)
            where TEvent : DomainEvent
        {
            var handler = CreateDomainEventHandler();
            // A synchronous exception is turned into a faulted task, so callers see the same kind
            // of failure as from the async overloads.
            _domainEventHandlers.Add(handler, new HandleDelegate<TEvent>(ev =>
            {
                try
                {
                    handle(ev);
                    return Task.CompletedTask;
                }
                catch (Exception e)
                {
                    return Task.FromException(e);
                }
            }));

            return handler;
        }

        public DomainEventHandler RegisterTransactionalHandler<TEvent>(Action<TEvent> handle)
            where TEvent : DomainEvent
        {
            var handler = CreateTransactionalDomainEventHandler();
            _domainEventHandlers.Add(handler, new HandleDelegate<TEvent>(ev =>
            {
                try
                {
                    handle(ev);
                    return Task.CompletedTask;
                }
                catch (Exception e)
                {
                    return Task.FromException(e);
                }
            }));

            return handler;
        }

        public DomainEventHandler AddHandler<TEvent>(Func<TEvent, Task> handle, DomainEventHandler next)
            where TEvent : DomainEvent
        {
            // The new handler links to next, so the returned handler becomes the head of a chain,
            // and dispatch that starts from it visits it before next.
            var handler = CreateDomainEventHandler(next);
            _domainEventHandlers.Add(handler, new HandleDelegate<TEvent>(handle));

            return handler;
        }

        public DomainEventHandler AddTransactionalHandler<TEvent>(Func<TEvent, Task> handle, DomainEventHandler next)
            where TEvent : DomainEvent
        {
            var handler = CreateTransactionalDomainEventHandler(next);
            _domainEventHandlers.Add(handler, new HandleDelegate<TEvent>(handle));

            return handler;
        }

        private DomainEventHandler CreateDomainEventHandler(DomainEventHandler? next = null)
        {
            return new DomainEventHandler(this, next);
        }

        private TransactionalDomainEventHandler CreateTransactionalDomainEventHandler(DomainEventHandler? next = null)
        {
            return new TransactionalDomainEventHandler(this, next);
        }

        private Task Handle(InvokeTestFunc c)
        {
            // Finally sets the completion source even when the delegate throws, so a failed
            // handler does not leave a waiting TestEvent hanging.
            return TryCatch(() => HandleEvent(c.Event, c.Func))
                .Finally(() => c.CompletionSource.TrySetResult())
                .MatchError(_errorHandler.Send);
        }

        private static Task HandleEvent(DomainEvent ev, Delegate func)
        {
            // DynamicInvoke passes the event as the only argument, so the delegate's parameter
            // type must accept the event's runtime type; a synchronous throw arrives wrapped in
            // TargetInvocationException.
            return (Task)func.DynamicInvoke(ev);
        }

        public virtual Task Send(DomainEvent ev)
        {
            // A TestEvent must wrap a DomainEventWrapper, and any other event must itself be one;
            // otherwise InvalidOperationException is thrown and goes to the error agent. If a
            // TestEvent has no matching handlers, it completes at once.
            return TryCatch(() => ev.AsOption<TestEvent>().Match(
                    testEvent => testEvent.OriginalEvent
                            .AsOption<DomainEventWrapper>()
                            .ThrowIfNone<InvalidOperationException>()
                            .Tap(wrapper => Some(FList.CreateRange(GetHandlers(wrapper)))
                                .Where(list => !list.IsEmpty)
                                .IfNone(() => testEvent.CompletionSource.TrySetResult())
                                .Tap(async handlers =>
                                {
                                    // Holds one task per queued handler; transactional handlers
                                    // are awaited inline before the loop moves on, so they need no
                                    // entry.
                                    var tasks = FList<Task>.Empty;

                                    foreach (var (func, handler) in handlers)
                                    {
                                        switch (handler)
                                        {
                                            // This case must come before DomainEventHandler
                                            // because the transactional type is assignable to
                                            // DomainEventHandler; in the reverse order,
                                            // transactional handlers would be queued as well.
                                            case TransactionalDomainEventHandler:
                                                await TryCatch(() => HandleEvent(wrapper.Event, func)).MatchError(_errorHandler.Send);
                                                break;
                                            case DomainEventHandler:
                                                // Each queued call gets its own completion source,
                                                // which Handle sets after the delegate runs; its
                                                // task is collected before the message is sent.
                                                await Some(new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously))
                                                    .Tap(tcs => tasks = tasks.AddFirst(tcs.Task))
                                                    .Tap(tcs => _self.Send(new InvokeTestFunc(wrapper.Event, func, tcs)));
                                                break;
                                            default: throw new NotSupportedException();
                                        }
                                    }

                                    // If only transactional handlers matched, their work is
                                    // already done and the test finishes here; otherwise it
                                    // finishes once every queued call has run, even a failed one,
                                    // because Handle always sets its source to a result.
                                    if (tasks.IsEmpty)
                                        testEvent.CompletionSource.TrySetResult();
                                    else
                                        _ = Task.WhenAll(tasks).ContinueWith(_ => testEvent.CompletionSource.TrySetResult());
                                })),
                    () => ev.AsOption<DomainEventWrapper>()
                        .ThrowIfNone<InvalidOperationException>()
                        .Tap(async wrapper =>
                        {
                            // The enumerator is lazy, so the chain is walked while dispatch
                            // proceeds, and a handler that has been collected in the meantime is
                            // skipped.
                            using var handlers = GetHandlers(wrapper).GetEnumerator();
                            while (handlers.MoveNext())
                            {
                                var (func, handler) = handlers.Current;

                                switch (handler)
                                {
                                    case TransactionalDomainEventHandler:
                                        await TryCatch(() => HandleEvent(wrapper.Event, func)).MatchError(_errorHandler.Send);
                                        continue;
                                    case DomainEventHandler:
                                        // Only the enqueue is awaited; the delegate runs later on
                                        // the agent, and nothing reports back when it completes.
                                        await _self.Send(new InvokeFunc(wrapper.Event, func));
                                        continue;
                                    default: throw new NotSupportedException();
                                }
                            }
                        })))
                .MatchError(_errorHandler.Send);
        }

        private IEnumerable<(Delegate Func, DomainEventHandler handler)> GetHandlers(
            DomainEventWrapper wrapper)
        {
            var originalEventType = wrapper.Event.GetType().FullName;
            var handler = wrapper.Handler;
            while (handler is not null)
            {
                // Matching uses the exact full type name, compared without case, so a delegate for
                // a base event type never fires for a derived event: for an event of runtime type
                // X, HandleDelegate<X> matches but HandleDelegate<DomainEvent> does not. Handlers
                // missing from this table are skipped, but the walk still continues through Next.
                if (_domainEventHandlers.TryGetValue(handler, out var func) &&
                    string.Equals(func.GetType().GenericTypeArguments[0].FullName, originalEventType,
                        StringComparison.OrdinalIgnoreCase))
                    yield return (func, handler);
                handler = handler.Next;
            }
        }

        /// <summary>
        /// Stops the underlying agent and returns what it reports.
        /// </summary>
        public virtual StopWaiting Stop()
        {
            return _self.Stop();
        }
    }
}
