/*
 * One channel of an IO configuration. The property names are data: the generator publishes every
 * property as "<name>(<index>)" (e.g. %type_size(0)%) and JSON keeps these names, because the
 * channel travels inside the linkvars_input/linkvars_output JSON of the section dictionaries.
 */
using System.Text.Json;

namespace SourceGenerator.Infrastructure.Target;

public sealed class ChannelData
{
    public int Id { get; init; }

    public string? DisplayName { get; init; }

    public string? Name { get; init; }

    public string? Description { get; init; }

    public string? type { get; init; }

    public uint? type_size { get; init; }

    /// <summary>
    /// Index of a sub-item; when set, the channel's sections are looked up as sub&lt;n&gt;.&lt;section&gt;.
    /// </summary>
    public uint? subindex { get; init; }

    public string? mode { get; init; }

    public string? default_mode { get; init; }

    public string? fix_var_name { get; init; }

    public string? def_var_name { get; init; }

    public JsonElement? min { get; init; }

    public JsonElement? max { get; init; }

    public JsonElement? defaultValue { get; init; }

    public IReadOnlyDictionary<string, string>? interfaces { get; init; }

    public IReadOnlyDictionary<string, string>? sections { get; init; }

    public IReadOnlyCollection<ChannelData>? subchannels { get; init; }
}
