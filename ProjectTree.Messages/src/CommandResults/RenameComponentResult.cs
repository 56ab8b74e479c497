/*
 * ProjectTree's reply to RenameComponentCommand: IsFailure is true when the command could not be carried out.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class RenameComponentResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
