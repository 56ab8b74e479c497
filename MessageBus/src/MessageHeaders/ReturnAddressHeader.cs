/*
 * The header of a command: the channel its result is sent to.
 */
namespace MessageBus.MessageHeaders;

public class ReturnAddressHeader<T>(IMessageChannel<T> resultChannel)
{
    public IMessageChannel<T> ResultChannel { get; } = resultChannel;
}
