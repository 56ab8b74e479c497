/*
 * ProjectTree's reply to AddProgramLinksToTaskCommand: IsFailure is true when the command could not be carried out.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class AddProgramLinksToTaskResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
