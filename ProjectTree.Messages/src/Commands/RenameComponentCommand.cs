/*
 * Asks ProjectTree to give a component a new name. The sender passes the reply channel itself,
 * last; the constructor wraps it into the header the handler reads.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public class RenameComponentCommand(
    Guid componentUId,
    Urn pluginUrn,
    string newName,
    IMessageChannel<RenameComponentResult> channel)
    : Command<ReturnAddressHeader<RenameComponentResult>>(new ReturnAddressHeader<RenameComponentResult>(channel))
{
    public Guid ComponentUId { get; } = componentUId;

    public Urn PluginUrn { get; } = pluginUrn;

    public string NewName { get; } = newName;
}
