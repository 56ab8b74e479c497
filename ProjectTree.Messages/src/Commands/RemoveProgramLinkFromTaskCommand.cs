/*
 * Asks ProjectTree to remove the program link at a given order from a task; the reply is a
 * RemoveComponentResult.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public class RemoveProgramLinkFromTaskCommand(
    ReturnAddressHeader<RemoveComponentResult> header,
    Guid taskComponentUId,
    int programLinkOrder,
    string programName) : Command<ReturnAddressHeader<RemoveComponentResult>>(header)
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public int ProgramLinkOrder { get; } = programLinkOrder;

    public string ProgramName { get; } = programName;
}
