/*
 * Describes a variable returned by the debug layer as a tree: structures carry their members in
 * SubValues, each itself a DebugVariable. Name is required when deserializing; Type, Value and
 * SubValues may be missing. HasFields has no JSON name attribute, so it binds by its property
 * name.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceDebug;

public class DebugVariable
{
    /// <summary>
    /// Имя переменной, может отличаться от того, что в отладке в группированном режиме
    /// </summary>
    [JsonPropertyName("Name")]
    public required string Name { get; init; }

    /// <summary>
    /// Текстовый типа данных
    /// </summary>
    [JsonPropertyName("Type")]
    public string? Type { get; init; }

    /// <summary>
    /// Текущее значение переменной (только для чтения)
    /// </summary>
    [JsonPropertyName("Value")]
    public string? Value { get; init; }

    /// <summary>
    /// Вложенные переменные в ней. Актуально только для структур
    /// </summary>
    [JsonPropertyName("SubValues")]
    public IReadOnlyCollection<DebugVariable>? SubValues { get; init; }

    /// <summary>
    /// Есть ли поля у переменной
    /// </summary>
    public bool HasFields { get; init; }
}
