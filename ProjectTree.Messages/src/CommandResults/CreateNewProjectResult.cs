/*
 * ProjectTree's reply to CreateNewProjectCommand: IsFailure is true when the command could not be carried out.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class CreateNewProjectResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
