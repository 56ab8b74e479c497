/*
 * Routes a message to the handler registered for its type. A handler registered for T also takes
 * subtypes of T; the handler of the exact type wins, then the nearest base class, then any other
 * registered type the message is assignable to (interfaces). Send-handlers and ask-handlers are
 * kept apart (one type may have both); a second handler of the same kind for a type throws.
 * Disposing what a Register call returns removes that handler. A message with no handler becomes
 * an UnhandledCommandException (ask: UnhandledAskMessageException) passed to the unhandled-message
 * hook, or thrown when no hook is set. Registrations may change while messages are handled.
 */
using System.Collections.Immutable;
using AgentModel.Properties;

namespace AgentModel;

internal class MessageRegistrator(string agentName)
{
    private readonly Lock _lock = new();

    /// <summary>Send-handlers (ask = false) and ask-handlers (ask = true) by registered type.</summary>
    private ImmutableDictionary<(Type type, bool ask), Delegate> _handlers = ImmutableDictionary<(Type, bool), Delegate>.Empty;

    private Func<UnhandledMessageException, Task>? _unhandledMessage;

    public async Task Handle(object message)
    {
        var (_, handle) = FindHandler(message);
        if (handle != null)
            await handle(message);
        else
            await Unhandled(new UnhandledCommandException(agentName, message));
    }

    public async Task<object?> HandleAsk(object message)
    {
        if (Find(message, true).handle is Func<object, Task<object?>> handle)
            return await handle(message);

        await Unhandled(new UnhandledAskMessageException(agentName, message));
        return null;
    }

    /// <summary>Registered type and handler for the message, or (null, null) when none matches.</summary>
    public (Type? type, Func<object, Task>? handle) FindHandler(object message)
    {
        var (type, handle) = Find(message, false);
        return (type, (Func<object, Task>?)handle);
    }

    public IDisposable RegisterHandler<T>(Func<T, Task> handle)
        => Register(typeof(T), false, new Func<object, Task>(message => handle((T)message)));

    public IDisposable RegisterHandler<T>(Action<T> handle)
        => Register(typeof(T), false, new Func<object, Task>(message =>
        {
            handle((T)message);
            return Task.CompletedTask;
        }));

    public IDisposable RegisterAskHandler<T, TResult>(Func<T, TResult> handle)
        => Register(typeof(T), true, new Func<object, Task<object?>>(message => Task.FromResult<object?>(handle((T)message))));

    public IDisposable RegisterAskHandler<T, TResult>(Func<T, Task<TResult>> handle)
        => Register(typeof(T), true, new Func<object, Task<object?>>(async message => await handle((T)message)));

    public void RegisterUnhandledMessageHandler(Func<UnhandledMessageException, Task> handle)
        => _unhandledMessage = handle;

    private Task Unhandled(UnhandledMessageException exception)
        => _unhandledMessage != null ? _unhandledMessage(exception) : throw exception;

    private (Type? type, Delegate? handle) Find(object message, bool ask)
    {
        var handlers = _handlers;
        for (var type = message.GetType(); type != null; type = type.BaseType)
        {
            if (handlers.TryGetValue((type, ask), out var handle))
                return (type, handle);
        }

        foreach (var ((type, isAsk), handle) in handlers)
        {
            if (isAsk == ask && type.IsInstanceOfType(message))
                return (type, handle);
        }

        return default;
    }

    private IDisposable Register(Type type, bool ask, Delegate handle)
    {
        lock (_lock)
        {
            if (_handlers.ContainsKey((type, ask)))
                throw new InvalidOperationException(string.Format(Resources.MessageDispatcher_MessageHandlerRegisteredAlready, type));

            _handlers = _handlers.Add((type, ask), handle);
        }

        // Removes only this registration, not a later one for the same type.
        return Disposable.Create(() =>
        {
            lock (_lock)
            {
                if (_handlers.TryGetValue((type, ask), out var current) && ReferenceEquals(current, handle))
                    _handlers = _handlers.Remove((type, ask));
            }
        });
    }
}

/// <summary>
/// Typed form: accepts only TMessage and handlers for TMessage or its subtypes; the routing is that
/// of the untyped registrator.
/// </summary>
internal class MessageRegistrator<TMessage>(string agentName)
{
    private readonly MessageRegistrator _registrator = new(agentName);

    public Task Handle(TMessage message)
        => _registrator.Handle(message!);

    public Task<object?> HandleAsk(TMessage message)
        => _registrator.HandleAsk(message!);

    public IDisposable RegisterHandler<T>(Func<T, Task> handle) where T : TMessage
        => _registrator.RegisterHandler(handle);

    public IDisposable RegisterHandler<T>(Action<T> handle) where T : TMessage
        => _registrator.RegisterHandler(handle);

    public IDisposable RegisterAskHandler<T, TResult>(Func<T, TResult> handle) where T : TMessage
        => _registrator.RegisterAskHandler(handle);

    public IDisposable RegisterAskHandler<T, TResult>(Func<T, Task<TResult>> handle) where T : TMessage
        => _registrator.RegisterAskHandler(handle);

    public void RegisterUnhandledMessageHandler(Func<UnhandledMessageException, Task> handle)
        => _registrator.RegisterUnhandledMessageHandler(handle);
}
