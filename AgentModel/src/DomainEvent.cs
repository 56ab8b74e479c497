/*
 * Abstract base for domain events; the protected constructor allows only subclasses.
 */
namespace AgentModel
{
    public abstract class DomainEvent
    {
        protected DomainEvent() { }
    }
}
