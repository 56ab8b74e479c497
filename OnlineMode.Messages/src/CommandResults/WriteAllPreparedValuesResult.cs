/*
 * Reply to WriteAllPreparedValuesCommand. The constructor parameter keeps the name WasCancelled,
 * because senders pass it as a named argument.
 */
using MessageBus;

namespace OnlineMode.Messages.CommandResults;

public sealed class WriteAllPreparedValuesResult(bool WasCancelled) : Message
{
    public bool WasCancelled { get; } = WasCancelled;
}
