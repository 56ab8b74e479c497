/*
 * Base of a context's door on the bus: the context registers one handler per command type and per
 * event type in its constructor; Handle runs the handler registered for the message's type (or the
 * nearest base type), CanHandle says whether an event handler is registered for an event.
 * Registering a type again replaces its handler. A message with no handler fails the returned task,
 * so the broker hands the error to UnhandledError.
 */
using System.Collections.Concurrent;

namespace MessageBus;

public abstract class MessageEndPoint : IMessageEndPoint
{
    private readonly ConcurrentDictionary<Type, Func<Message, Task>> _commandHandlers = new();
    private readonly ConcurrentDictionary<Type, Func<Message, Task>> _eventHandlers = new();

    public Task Handle(Message command)
    {
        var handlers = command is Event ? _eventHandlers : _commandHandlers;

        return FindHandler(handlers, command.GetType()) is { } handler
            ? handler(command)
            : Task.FromException(new InvalidOperationException(
                $"{GetType().FullName} has no handler for {command.GetType().FullName}."));
    }

    public bool CanHandle(Event @event) => FindHandler(_eventHandlers, @event.GetType()) is not null;

    public abstract Task UnhandledError(Exception exception);

    protected void RegisterCommandHandler<T>(Func<T, Task> handler) where T : Message =>
        _commandHandlers[typeof(T)] = message => handler((T)message);

    protected void RegisterEventHandler<T>(Func<T, Task> handler) where T : Event =>
        _eventHandlers[typeof(T)] = message => handler((T)message);

    private static Func<Message, Task>? FindHandler(ConcurrentDictionary<Type, Func<Message, Task>> handlers, Type messageType)
    {
        for (var type = messageType; type is not null && type != typeof(Message); type = type.BaseType)
            if (handlers.TryGetValue(type, out var handler))
                return handler;

        return null;
    }
}
