/*
 * A type that a target component defines for its channels (e.g. an enumeration): its limits, its
 * default and its set of allowed values. It is preferred over the built-in IEC 61131 table.
 */
using System.Text.Json;

namespace SourceGenerator.Infrastructure.Target;

public sealed class InternalType
{
    public string TypeName { get; init; } = string.Empty;

    public JsonElement? Default { get; init; }

    public JsonElement? Min { get; init; }

    public JsonElement? Max { get; init; }

    /// <summary>
    /// Allowed values in order; the first gives the default and minimum, the last the maximum.
    /// </summary>
    public IEnumerable<InternalTypeValue>? ValuesSet { get; init; }
}

public sealed class InternalTypeValue
{
    public JsonElement? Value { get; init; }
}
