/*
 * No to CanAddComponentQuery and CanLinkProgramsToTaskQuery, with the reason shown to the user.
 */
using MessageBus;

namespace ProjectTree.Messages.Responses;

public sealed class CanNotAddComponentResponse(string reason) : Message
{
    public string Reason { get; } = reason;
}
