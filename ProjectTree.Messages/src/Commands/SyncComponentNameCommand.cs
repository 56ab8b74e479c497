/*
 * Asks ProjectTree to take over a component's new name as its plug-in reports it; the header,
 * passed last, pins the reply to SyncComponentNameResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public class SyncComponentNameCommand(
    Guid componentUId,
    Urn pluginUrn,
    string newName,
    ReturnAddressHeader<SyncComponentNameResult> header) : Command<ReturnAddressHeader<SyncComponentNameResult>>(header)
{
    public Guid ComponentUId { get; } = componentUId;

    public Urn PluginUrn { get; } = pluginUrn;

    public string NewName { get; } = newName;
}
