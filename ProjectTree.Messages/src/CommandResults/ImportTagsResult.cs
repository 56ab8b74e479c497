/*
 * ProjectTree's reply to ImportTagsCommand: IsFailure is true when the command could not be carried out.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class ImportTagsResult(bool isFailure) : Message
{
    public bool IsFailure { get; } = isFailure;
}
