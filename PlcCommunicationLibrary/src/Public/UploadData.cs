/*
 * One file to upload from memory: the name it gets on the PLC and its bytes.
 */
namespace PlcCommunicationLibrary.Public;

public sealed class UploadData
{
    public required string Filename { get; init; }
    public ReadOnlyMemory<byte> Data { get; init; }
}
