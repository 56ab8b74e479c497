/*
 * Parameters of workspace/didChangeWatchedFiles: the files that changed, each with its URI and the
 * kind of change (1 created, 2 changed, 3 deleted).
 */
using System.Text.Json.Serialization;

namespace LanguageServerProxy.LanguageServerProtocol;

internal sealed class DidChangeWatchedFilesParams(FileEvent[] changes)
{
    [JsonInclude, JsonPropertyName("changes")]
    internal FileEvent[] Changes { get; } = changes;
}

internal sealed class FileEvent(string uri, int type)
{
    [JsonInclude, JsonPropertyName("uri")]
    internal string Uri { get; } = uri;

    [JsonInclude, JsonPropertyName("type")]
    internal int Type { get; } = type;
}
