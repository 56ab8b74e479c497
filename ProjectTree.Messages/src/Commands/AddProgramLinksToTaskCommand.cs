/*
 * Asks ProjectTree to link programs to a task; the link indexes and program names pair by
 * position. The reply is an AddProgramLinksToTaskResult.
 */
using System.Collections.Immutable;
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public class AddProgramLinksToTaskCommand(
    ReturnAddressHeader<AddProgramLinksToTaskResult> header,
    Guid taskComponentUId,
    ImmutableArray<int> linkIndexes,
    ImmutableArray<string> programNames) : Command<ReturnAddressHeader<AddProgramLinksToTaskResult>>(header)
{
    public Guid TaskComponentUId { get; } = taskComponentUId;

    public ImmutableArray<int> LinkIndexes { get; } = linkIndexes;

    public ImmutableArray<string> ProgramNames { get; } = programNames;
}
