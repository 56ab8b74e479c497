/*
 * Sends a message to the context that owns it (a command) or to every context that handles it (an event).
 */
namespace MessageBus;

public interface IMessageBus
{
    Task Send(Message message);
}
