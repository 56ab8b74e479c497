/*
 * Dispatches completion-tracked messages. A serial agent matches each message to the first handler
 * registered for a compatible type and hands the message, its header, its correlation-id getter
 * and its lifetime to an aggregator. The aggregator forwards runnable work to a parallel runner
 * agent, which calls the matched handler. Forward wraps a plain delegate into a message so it goes
 * through the same path. Unmatched messages are reported to the error handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using AgentModel.Contract;
using AgentModel.Messages;
using AgentModel.Properties;
using FunctionalProgramming;

namespace AgentModel.Implementations;

internal class MessageDispatcherWithConfirmation : IMessageDispatcherWithConfirmation
{
    private readonly Aggregator _aggregator;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<Message<CompletionHeader>> _self;
    private readonly List<MessageHandler> _handlers = new();

    internal MessageDispatcherWithConfirmation(IAgent<Exception> errorHandler,
        IAgent<LogMessage>? logAgent, int messageLifeTime, TaskScheduler? taskScheduler = null)
    {
        _errorHandler = errorHandler;
        // Without a scheduler the runner uses StartAsParallel; with one, it runs in parallel on
        // that scheduler.
        var runner = taskScheduler == null
            ? Agent.StartAsParallel<RunnerMessage>(Agent.NameFromType<MessageDispatcherWithConfirmation>(), Run,
                errorHandler.Send)
            : Agent.Start<RunnerMessage>(Agent.NameFromType<MessageDispatcherWithConfirmation>(), Run,
                errorHandler.Send, taskScheduler: taskScheduler, isParallel: true);
        _aggregator = new Aggregator(runner, errorHandler, logAgent, messageLifeTime);
        _self = Agent.Start<Message<CompletionHeader>>(Agent.NameFromType(this), HandleMessage, errorHandler.Send,
            logAgent != null ? logAgent.Send : null);
        // Built-in handlers for forwarded delegates. If the delegate throws, the header is
        // completed before rethrowing, so the completion does not stay pending.
        RegisterHandler<ForwardCorrelationMessage>(async msg =>
            {
                try
                {
                    await msg.Handle(msg.Header);
                }
                catch (Exception e)
                {
                    msg.Header.Complete();
                    throw;
                }
            },
            msg => msg.CorrelationIds);
        RegisterHandler<ForwardGlobalMessage>(async msg =>
        {
            try
            {
                await msg.Handle(msg.Header);
            }
            catch (Exception e)
            {
                msg.Header.Complete();
                throw;
            }
        });
    }

    public void RegisterHandler<TMessage>(Func<TMessage, Task> handle,
        Func<TMessage, ImmutableArray<Guid>>? getCorrelationIds = null) where TMessage : Message<CompletionHeader>
    {
        EnforceHandlerRegistrationInvariants<TMessage>();
        // Handlers are stored untyped and cast back on each call; the getter stays null when no
        // correlation ids apply.
        _handlers.Add(new MessageHandler(typeof(TMessage), msg => handle((TMessage)msg),
            getCorrelationIds != null ? msg => getCorrelationIds((TMessage)msg) : null));
    }

    public void RegisterHandler<TMessage>(Action<TMessage> handle,
        Func<TMessage, ImmutableArray<Guid>>? getCorrelationIds = null) where TMessage : Message<CompletionHeader>
    {
        EnforceHandlerRegistrationInvariants<TMessage>();
        // Synchronous exceptions become a faulted task, so both overloads report failure the same
        // way.
        _handlers.Add(new MessageHandler(typeof(TMessage), o =>
        {
            try
            {
                handle((TMessage)o);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }, getCorrelationIds != null ? msg => getCorrelationIds((TMessage)msg) : null));
    }

    public Task Forward(Func<CompletionHeader, Task> handle,
        ImmutableArray<Guid> correlationIds = default, int timeToLive = -1)
    {
        // Only an uninitialized array counts as default. An initialized empty array still takes
        // the correlation route.
        if (correlationIds != default)
            return _self.Send(new ForwardCorrelationMessage(handle, correlationIds, timeToLive));
        return _self.Send(new ForwardGlobalMessage(handle, timeToLive));
    }

    public Task Forward(Func<Task> handle, ImmutableArray<Guid> correlationIds = default, int timeToLive = -1)
    {
        if (correlationIds != default)
            return _self.Send(new ForwardCorrelationMessage(header => handle().Then(header.Complete), correlationIds,
                timeToLive));
        // The header is completed after the delegate's task finishes. The other overload leaves
        // completion to the supplied delegate.
        return _self.Send(new ForwardGlobalMessage(header => handle().Then(header.Complete), timeToLive));
    }

    private Task HandleMessage(Message<CompletionHeader> message)
    {
        var type = message.GetType();
        // Handlers are tried in registration order against the message type or its base types, so
        // an earlier base-type registration catches subclasses.
        var found = _handlers.FirstOrDefault(item => type.IsAssignableTo(item.Type));
        // FirstOrDefault returns a default struct with a null Type, which no registered handler
        // equals.
        if (found == default)
            return _errorHandler.Send(new UnhandledCommandException(Name, message));
        return _aggregator.Send(new MessageWithCompletion(message.Header,
            new RunnerMessage(message.Header, message, found.Handle), found.GetCorrelationIds, message.TimeToLive));
    }

    private static async Task Run(RunnerMessage msg)
    {
        await msg.Handler(msg.OriginalMessage);
    }

    private void EnforceHandlerRegistrationInvariants<TMessage>()
    {
        // Only an exact type match is rejected; registering a derived type of an existing one is
        // allowed.
        if (_handlers.Any(item => item.Type == typeof(TMessage)))
            throw new InvalidOperationException(string.Format(Resources.HandlerAlreadyRegistered, Name,
                typeof(TMessage).FullName));
    }

    public string Name => _self.Name;

    public Task Send(Message<CompletionHeader> message)
    {
        return _self.Send(message);
    }

    public StopWaiting Stop()
    {
        return new StopWaiting(StopImpl());
    }

    /// <summary>
    /// The dispatcher agent stops first, so nothing new reaches the aggregator before the
    /// aggregator itself stops.
    /// </summary>
    private async Task StopImpl()
    {
        await _self.Stop().CompletionTask;
        await _aggregator.Stop().CompletionTask;
    }
}

internal readonly record struct MessageHandler
{
    internal readonly Type Type;
    internal readonly Func<object, Task> Handle;
    internal readonly Func<object, ImmutableArray<Guid>>? GetCorrelationIds;

    internal MessageHandler(Type type, Func<object, Task> handle,
        Func<object, ImmutableArray<Guid>>? getCorrelationIds = null)
    {
        Type = type;
        Handle = handle;
        GetCorrelationIds = getCorrelationIds;
    }
}
