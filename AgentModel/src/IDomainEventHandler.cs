/*
 * Contract for an object that asynchronously handles one kind of domain event; contravariance lets
 * a handler for a base event serve a derived one.
 */
namespace AgentModel;

public interface IDomainEventHandler<in TEvent> where TEvent: DomainEvent
{
    Task Handle(TEvent @event);
}
