/*
 * Event store contract taking EventStoreCommand messages either one-way via Send or with a typed
 * reply via Ask.
 */
using AgentModel.Messages.EventStore;

namespace AgentModel.Implementations;

public interface IEventStore
{
    Task Send(EventStoreCommand message);

    AgentModel.Contract.StopWaiting Stop();

    Task<TResult> Ask<TResult>(EventStoreCommand message);
}
