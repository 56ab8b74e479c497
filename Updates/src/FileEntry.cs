/*
 * One file listed in a manifest; the internal IsEmpty flag, set only by AsEmpty, is non-public and
 * so never serialized.
 */
using System.Text.Json.Serialization;

namespace Updates;

public class FileEntry
{
    internal static FileEntry AsEmpty() => new() { IsEmpty = true };

    internal bool IsEmpty { get; init; }

    [JsonPropertyName("path")]
    public string? Path { get; set; }

    [JsonPropertyName("hash")]
    public string? Hash { get; set; }

    [JsonPropertyName("url")]
    public string? Url { get; set; }
}
