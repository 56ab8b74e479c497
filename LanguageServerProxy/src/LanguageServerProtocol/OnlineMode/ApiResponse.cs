/*
 * Envelope of a debug reply whose payload sits under "data", as debug/session/connect answers.
 */
using System.Text.Json.Serialization;

namespace LanguageServerProxy.LanguageServerProtocol.OnlineMode;

internal sealed class ApiResponse<T>
{
    [JsonInclude, JsonPropertyName("data")]
    internal T? Data { get; init; }
}
