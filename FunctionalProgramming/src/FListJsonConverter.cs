/*
 * Lets System.Text.Json read and write FList values as ordinary JSON arrays. The factory matches
 * any closed FList type and creates the typed converter for its element type by reflection.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FunctionalProgramming;
/// <summary>
/// Кастомный конвертер для FList 
/// </summary>
public sealed class FListJsonConverter<T> : JsonConverter<FList<T>>
{
    public override FList<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Only an array is accepted; any other token, including null, throws JsonException.
        if (reader.TokenType != JsonTokenType.StartArray)
            throw new JsonException();

        var result = FList<T>.Empty;
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndArray) break;
            var value = JsonSerializer.Deserialize<T>(ref reader, options);
            // Prepending takes constant time, so elements are collected in reverse and flipped
            // once at the end: [1, 2, 3] builds 3→2→1, and Reverse then gives 1→2→3.
            result = result.AddFirst(value!);
        }

        return result.Reverse();
    }

    /// <summary>
    /// Serializing the value as IEnumerable&lt;T&gt; writes a plain array of its elements in list
    /// order.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, FList<T> value, JsonSerializerOptions options) =>
        JsonSerializer.Serialize(writer, value.AsEnumerable(), options);
}

/// <summary>
/// Контракт конвертера для FList
/// </summary>
public sealed class FListJsonConverterFactory : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert) =>
        typeToConvert.IsGenericType &&
        typeToConvert.GetGenericTypeDefinition() == typeof(FList<>);

    public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        // FList has one type argument, so index 0 is the element type.
        var elementType = typeToConvert.GetGenericArguments()[0];
        var converterType = typeof(FListJsonConverter<>).MakeGenericType(elementType);

        return (JsonConverter?)Activator.CreateInstance(converterType);
    }
}
