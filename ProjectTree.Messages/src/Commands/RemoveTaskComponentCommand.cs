/*
 * Asks ProjectTree to remove a task of a device, naming the plug-in that edits it; the reply is a
 * RemoveComponentResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;
using UniformResourceName;

namespace ProjectTree.Messages.Commands;

public class RemoveTaskComponentCommand(
    ReturnAddressHeader<RemoveComponentResult> header,
    Guid removingComponentUId,
    Urn consumerUrn,
    Guid deviceComponentUId) : Command<ReturnAddressHeader<RemoveComponentResult>>(header)
{
    public Guid RemovingComponentUId { get; } = removingComponentUId;

    public Urn ConsumerUrn { get; } = consumerUrn;

    public Guid DeviceComponentUId { get; } = deviceComponentUId;
}
