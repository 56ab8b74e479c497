/*
 * Message sent back to the requesting agent once the user supplies complete settings. It keeps the
 * original header so the final result reaches the first requester. The constructor takes names
 * before data, and the two pair by index.
 */
using System.Collections.Immutable;
using DeviceCommunication.Messages.CommandResults;
using MessageBus.MessageHeaders;

namespace DeviceCommunication.Messages
{
    internal sealed class WriteToDevice
    {
        internal ReturnAddressHeader<WriteProjectToDeviceResult> Header { get; }
        internal ImmutableArray<ReadOnlyMemory<byte>> Data { get; }
        internal ImmutableArray<string> FilesNames { get; }

        public WriteToDevice(ReturnAddressHeader<WriteProjectToDeviceResult> header, ImmutableArray<string> filesNames, ImmutableArray<ReadOnlyMemory<byte>> data)
        {
            Header = header;
            FilesNames = filesNames;
            Data = data;
        }
    }
}
