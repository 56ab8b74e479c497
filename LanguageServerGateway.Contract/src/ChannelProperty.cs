/*
 * Describes the value an inline control edits: its type name, optional bounds and what kind of
 * text it holds.
 */
namespace LanguageServerGateway.Contract;

public sealed class ChannelProperty
{
    public string TypeName { get; init; }

    public string? Min { get; init; }

    public string? Max { get; init; }

    public ChannelMode? Mode { get; init; }
}
