/*
 * Describes one stack frame of a stopped controller task as read from JSON: the frame id is
 * required, while source file and line may be absent and then stay null.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceDebug;

public sealed class FrameInfo
{
    /// <summary>
    /// фрейм в котором сейчас находимся
    /// </summary>
    [JsonPropertyName("FrameID")]
    public required int FrameId { get; init; }

    /// <summary>
    /// имя файла с исходным кодом
    /// </summary>
    [JsonPropertyName("Source")]
    public string? SourceFileName { get; init; }

    /// <summary>
    /// Номер линии в ту исходного кода
    /// </summary>
    [JsonPropertyName("Line")]
    public int? LineNumber { get; init; }
}
