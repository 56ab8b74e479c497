/*
 * Manifest JSON with camelCase names; every property is nullable because missing fields
 * deserialize to null.
 */
using System.Text.Json.Serialization;

namespace Updates;

public class Manifest
{
    [JsonPropertyName("productVersion")]
    public string? ProductVersion { get; set; }

    [JsonPropertyName("files")]
    public List<FileEntry>? Files { get; set; }

    [JsonPropertyName("serverBase")]
    public string? ServerBase { get; set; }

    [JsonPropertyName("productName")]
    public string? ProductName { get; set; }
}
