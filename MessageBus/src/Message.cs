/*
 * The message kinds of the bus: a command goes to the one context that owns it, its header carrying
 * the channel for the reply; an event goes to every context that can handle it.
 */
namespace MessageBus;

public abstract class Message;

public abstract class Command : Message;

public abstract class Command<THeader>(THeader header) : Command
{
    public THeader Header { get; } = header;
}

public abstract class Event : Message;
