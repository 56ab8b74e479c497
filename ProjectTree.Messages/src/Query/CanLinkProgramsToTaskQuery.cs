/*
 * Asks whether a task can take a given number of further program links. The answer is a
 * CanAddComponentResponse or a CanNotAddComponentResponse, so the header takes any Message.
 */
using MessageBus;
using MessageBus.MessageHeaders;

namespace ProjectTree.Messages.Query;

public class CanLinkProgramsToTaskQuery(
    ReturnAddressHeader<Message> header,
    Guid taskComponentUId,
    int programCount) : Command<ReturnAddressHeader<Message>>(header)
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public int ProgramCount { get; } = programCount;
}
