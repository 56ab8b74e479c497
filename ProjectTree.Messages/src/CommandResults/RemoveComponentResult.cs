/*
 * ProjectTree's one reply to every removal command (task, program organisation unit,
 * communication component, configurator device, program link). Its callers read the flag as
 * IsFailed: true when the removal could not be carried out.
 */
using MessageBus;

namespace ProjectTree.Messages.CommandResults;

public sealed class RemoveComponentResult(bool isFailed) : Message
{
    public bool IsFailed { get; } = isFailed;
}
