/*
 * Writes the built project files to the device; files and names pair by index. Not ProjectTree's
 * command of the same name, which carries nothing: ProjectTree sends this one with the files.
 */
using System.Collections.Immutable;
using DeviceCommunication.Messages.CommandResults;
using MessageBus;
using MessageBus.MessageHeaders;

namespace DeviceCommunication.Messages.Commands;

public class WriteProjectToDeviceCommand(
    ReturnAddressHeader<WriteProjectToDeviceResult> header,
    ImmutableArray<ReadOnlyMemory<byte>> files,
    ImmutableArray<string> fileNames) : Command<ReturnAddressHeader<WriteProjectToDeviceResult>>(header)
{
    public ImmutableArray<ReadOnlyMemory<byte>> Files { get; } = files;

    public ImmutableArray<string> FileNames { get; } = fileNames;
}
