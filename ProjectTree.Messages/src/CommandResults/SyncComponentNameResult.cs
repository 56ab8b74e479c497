/*
 * ProjectTree's reply to SyncComponentNameCommand: IsFailure is true when the command could not be carried out.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class SyncComponentNameResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
