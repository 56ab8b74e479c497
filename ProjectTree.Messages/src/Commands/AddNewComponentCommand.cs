/*
 * Asks ProjectTree to add a component made from a target component under a parent component of a
 * device, with the id and instance name chosen beforehand; the reply is an AddNewComponentResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public class AddNewComponentCommand(
    ReturnAddressHeader<AddNewComponentResult> header,
    Guid newComponentUId,
    Guid parentComponentUId,
    Guid deviceComponentUId,
    string targetComponentId,
    string instanceName) : Command<ReturnAddressHeader<AddNewComponentResult>>(header)
{
    public Guid NewComponentUId { get; } = newComponentUId;

    public Guid ParentComponentUId { get; } = parentComponentUId;

    public Guid DeviceComponentUId { get; } = deviceComponentUId;

    public string TargetComponentId { get; } = targetComponentId;

    public string InstanceName { get; } = instanceName;
}
