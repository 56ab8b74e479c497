/*
 * A place in a source file where the PLC accepts a breakpoint, read from JSON like FrameInfo.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceDebug;

public sealed class BreakPointLocation
{
    [JsonPropertyName("Source")]
    public string? SourceFileName { get; init; }

    [JsonPropertyName("Line")]
    public int LineNumber { get; init; }
}
