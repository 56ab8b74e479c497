/*
 * Asks whether a component made from a target component may be added under a parent component.
 * The answer is a CanAddComponentResponse or a CanNotAddComponentResponse, so the header takes any
 * Message.
 */
using MessageBus;
using MessageBus.MessageHeaders;

namespace ProjectTree.Messages.Query;

public class CanAddComponentQuery(
    ReturnAddressHeader<Message> header,
    Guid parentComponentUId,
    string targetComponentId) : Command<ReturnAddressHeader<Message>>(header)
{
    public Guid ParentComponentUId { get; } = parentComponentUId;

    public string TargetComponentId { get; } = targetComponentId;
}
