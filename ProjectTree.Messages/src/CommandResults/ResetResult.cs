/*
 * ProjectTree's reply to its own ResetCommand (not OnlineMode's or LibraryManager's of the same name): IsFailure is true when the command could not be carried out.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class ResetResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
