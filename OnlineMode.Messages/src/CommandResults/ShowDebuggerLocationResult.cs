/*
 * Reply to ShowDebuggerLocationCommand. The flag is true when the command failed or was cancelled.
 */
using MessageBus;

namespace OnlineMode.Messages.CommandResults;

public sealed class ShowDebuggerLocationResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
