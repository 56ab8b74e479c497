// ReSharper disable once CheckNamespace

namespace AgentModel;

public interface IDomainHandlers
{
    /// <summary>
    /// Registration comes in three shapes, an async delegate, a handler object or a synchronous
    /// action, each limited to DomainEvent types and returning a DomainEventHandler.
    /// </summary>
    DomainEventHandler RegisterHandler<TEvent>(Func<TEvent, Task> handle)
        where TEvent : DomainEvent;

    DomainEventHandler RegisterHandler<TEvent>(IDomainEventHandler<TEvent> eventHandler)
        where TEvent : DomainEvent;

    DomainEventHandler RegisterHandler<TEvent>(Action<TEvent> handle)
        where TEvent : DomainEvent;

    /// <summary>
    /// Takes an already obtained DomainEventHandler as next together with a new async delegate,
    /// instead of a delegate alone.
    /// </summary>
    DomainEventHandler AddHandler<TEvent>(Func<TEvent, Task> handle, DomainEventHandler next)
        where TEvent : DomainEvent;

    /// <summary>
    /// Transactional registration mirrors the plain set overload for overload.
    /// </summary>
    DomainEventHandler RegisterTransactionalHandler<TEvent>(Func<TEvent, Task> handle)
        where TEvent : DomainEvent;

    DomainEventHandler RegisterTransactionalHandler<TEvent>(IDomainEventHandler<TEvent> eventHandler)
        where TEvent : DomainEvent;

    DomainEventHandler RegisterTransactionalHandler<TEvent>(Action<TEvent> handle)
        where TEvent : DomainEvent;

    DomainEventHandler AddTransactionalHandler<TEvent>(Func<TEvent, Task> handle, DomainEventHandler next)
        where TEvent : DomainEvent;

    AgentModel.Contract.StopWaiting Stop();
}
