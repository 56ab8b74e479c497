/*
 * A context's door on the bus: it takes the commands sent to it, says which events it handles and
 * hears about the errors its handlers throw.
 */
namespace MessageBus;

public interface IMessageEndPoint
{
    Task Handle(Message command);

    bool CanHandle(Event @event);

    Task UnhandledError(Exception exception);
}
