/*
 * Asks ProjectTree to drop the unsaved changes of a component. The sender passes the reply
 * channel; the constructor wraps it into the header the handler reads.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public class RollbackComponentChangesCommand(
    IMessageChannel<RollbackComponentChangesResult> channel,
    Guid componentUId,
    Urn pluginUrn)
    : Command<ReturnAddressHeader<RollbackComponentChangesResult>>(
        new ReturnAddressHeader<RollbackComponentChangesResult>(channel))
{
    public Guid ComponentUId { get; } = componentUId;

    public Urn PluginUrn { get; } = pluginUrn;
}
