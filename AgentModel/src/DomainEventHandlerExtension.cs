/*
 * Provides fluent counterparts of the IDomainHandlers add methods: the handler being extended
 * becomes the next link of a newly created handler, and the new head is returned so that calls can
 * be chained. The Action overloads wrap the callback so that a synchronous exception becomes a
 * faulted task.
 */
using System;
using System.Threading.Tasks;

namespace AgentModel
{
    public static class DomainEventHandlerExtension
    {
        public static DomainEventHandler AddHandler<TEvent>(
            this DomainEventHandler handler,
            Func<TEvent, Task> handle,
            IDomainHandlers domainHandlers)
            where TEvent : DomainEvent
        {
            // Reorders the arguments to match the interface, with the callback first and the
            // existing chain passed as next.
            return domainHandlers.AddHandler(handle, handler);
        }
        public static DomainEventHandler AddTransactionalHandler<TEvent>(
            this DomainEventHandler handler,
            Func<TEvent, Task> handle,
            IDomainHandlers domainHandlers)
            where TEvent : DomainEvent
        {
            return domainHandlers.AddTransactionalHandler(handle, handler);
        }
        public static DomainEventHandler AddHandler<TEvent>(
            this DomainEventHandler handler,
            Action<TEvent> handle,
            IDomainHandlers domainHandlers)
            where TEvent : DomainEvent
        {
            return domainHandlers.AddHandler<TEvent>(
                ev =>
                {
                    // Catching here keeps failures inside the returned task, which matches how the
                    // async overloads report errors.
                    try
                    {
                        handle(ev);
                        return Task.CompletedTask;
                    }
                    catch (Exception e)
                    {
                        return Task.FromException(e);
                    }
                }
                , handler);
        }
        public static DomainEventHandler AddTransactionalHandler<TEvent>(
            this DomainEventHandler handler,
            Action<TEvent> handle,
            IDomainHandlers domainHandlers)
            where TEvent : DomainEvent
        {
            return domainHandlers.AddTransactionalHandler<TEvent>(
                ev =>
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
                }
                , handler);
        }
    }
}
