/*
 * Asks ProjectTree to create a new project file for a device target; the reply, a
 * CreateNewProjectResult, goes to the header's channel.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public class CreateNewProjectCommand(
    ReturnAddressHeader<CreateNewProjectResult> header,
    string targetFileName,
    string targetUId,
    string projectFileName,
    string modificationName,
    string authors,
    Guid projectUId,
    Version galtenixIdeVersion) : Command<ReturnAddressHeader<CreateNewProjectResult>>(header)
{
    public string TargetFileName { get; } = targetFileName;

    public string TargetUId { get; } = targetUId;

    public string ProjectFileName { get; } = projectFileName;

    public string ModificationName { get; } = modificationName;

    public string Authors { get; } = authors;

    public Guid ProjectUId { get; } = projectUId;

    public Version GaltenixIdeVersion { get; } = galtenixIdeVersion;
}
