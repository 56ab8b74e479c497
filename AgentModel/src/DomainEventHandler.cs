/*
 * Sends domain events to an agent, wrapping each one in a DomainEventWrapper that carries the
 * handler it came from. The receiving agent can then reach that handler and its Next link.
 * Handlers are created only inside this assembly and can be chained through Next.
 */
using System.Threading.Tasks;
using AgentModel.Contract;

namespace AgentModel
{
    public class DomainEventHandler
    {
        private readonly IAgent<DomainEvent> _agent;
        internal DomainEventHandler? Next { get; }

        internal DomainEventHandler(IAgent<DomainEvent> agent, DomainEventHandler? next = null)
        {
            _agent = agent;
            Next = next;
        }
        public Task Send(DomainEvent @event)
            => _agent.Send(new DomainEventWrapper(this, @event));

        /// <summary>
        /// Sends events in recorded order, awaiting each Send before the next one. The aggregate's
        /// list is cleared only after every send succeeds, so if one throws, all events stay
        /// recorded.
        /// </summary>
        public async Task SendAllRecordedEvents<TAggregate>(AggregateRoot<TAggregate> aggregate)
        {
            foreach (var ev in aggregate.GetRecordedEvents())
                await Send(ev);

            aggregate.ClearRecordedEvents();
        }
    }

    /// <summary>
    /// Adds no behavior; only its type sets it apart from DomainEventHandler.
    /// </summary>
    public sealed class TransactionalDomainEventHandler : DomainEventHandler
    {
        internal TransactionalDomainEventHandler(IAgent<DomainEvent> agent, DomainEventHandler? next = null) : base(agent, next) { }
    }

    /// <summary>
    /// Is itself a DomainEvent, so it fits the IAgent&lt;DomainEvent&gt; that the handler sends to.
    /// </summary>
    public sealed class DomainEventWrapper : DomainEvent
    {
        public DomainEventHandler Handler { get; }
        public DomainEvent Event { get; }

        internal DomainEventWrapper(DomainEventHandler handler, DomainEvent @event)
        {
            Handler = handler;
            Event = @event;
        }
    }
}
