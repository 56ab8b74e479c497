/*
 * Asks ProjectTree to rename a component's file after the component's name. The sender passes the
 * reply channel; the constructor wraps it into the header the handler reads.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public class ChangeFileNameByComponentNameCommand(
    IMessageChannel<ChangeFileNameByComponentNameResult> channel,
    Guid componentUId,
    Urn pluginUrn)
    : Command<ReturnAddressHeader<ChangeFileNameByComponentNameResult>>(
        new ReturnAddressHeader<ChangeFileNameByComponentNameResult>(channel))
{
    public Guid ComponentUId { get; } = componentUId;

    public Urn PluginUrn { get; } = pluginUrn;
}
