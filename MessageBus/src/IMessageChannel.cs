/*
 * Where a reply goes: replies never pass the bus, they go to the channel the sender made.
 */
namespace MessageBus;

public interface IMessageChannel<in T>
{
    Task Send(T message);
}
