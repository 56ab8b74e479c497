/*
 * ProjectTree's reply to AddNewComponentCommand: IsFailure is true when the command could not be carried out.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class AddNewComponentResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
