/*
 * Reply to SaveProjectCommand; its arrival tells the sender the save is over, and IsFailure is true
 * when the project could not be written.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class SaveProjectResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
