/*
 * Asks ProjectTree to open the project stored in a file, telling it the running IDE version; the
 * OpenProjectFromFileResult goes to the header's channel.
 */
using MessageBus;
using MessageBus.MessageHeaders;
using ProjectTree.Messages.CommandResults;

namespace ProjectTree.Messages.Commands;

public class OpenProjectFromFileCommand(
    ReturnAddressHeader<OpenProjectFromFileResult> header,
    string projectFileName,
    Version ideVersion) : Command<ReturnAddressHeader<OpenProjectFromFileResult>>(header)
{
    public string ProjectFileName { get; } = projectFileName;

    public Version IdeVersion { get; } = ideVersion;
}
