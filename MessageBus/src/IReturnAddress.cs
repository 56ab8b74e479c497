/*
 * Makes the channels a sender's replies come back on, and the headers that carry them.
 */
using MessageBus.MessageHeaders;

namespace MessageBus;

public interface IReturnAddress
{
    IMessageChannel<T> CreateSingleMessageChannel<T>(Func<T, Task> onResult);

    ReturnAddressHeader<T> CreateHeader<T>(IMessageChannel<T> channel);
}
