/*
 * The return address of one program part: it makes the channels replies come back on. A single
 * message channel hands the first message sent to it to the callback and ignores any later one;
 * a header just carries the channel inside a command.
 */
using MessageBus.MessageHeaders;

namespace MessageBus;

public class ReturnAddress(string name) : IReturnAddress
{
    public IMessageChannel<T> CreateSingleMessageChannel<T>(Func<T, Task> onResult) =>
        new SingleMessageChannel<T>($"{name}/{typeof(T).Name}", onResult);

    public ReturnAddressHeader<T> CreateHeader<T>(IMessageChannel<T> channel) => new(channel);

    public override string ToString() => name;

    private sealed class SingleMessageChannel<T>(string channelName, Func<T, Task> onResult) : IMessageChannel<T>
    {
        private int _delivered;

        public Task Send(T message) =>
            Interlocked.Exchange(ref _delivered, 1) == 0
                ? onResult(message)
                : Task.CompletedTask;

        public override string ToString() => channelName;
    }
}
