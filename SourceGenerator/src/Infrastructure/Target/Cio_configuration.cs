/*
 * One IO configuration of a target component: a numbered group of channels with a common type and
 * mode, its own sections and interfaces, and its visible and hidden channels.
 */
namespace SourceGenerator.Infrastructure.Target;

public sealed class Cio_configuration
{
    public int Id { get; init; }

    /// <summary>
    /// IEC 61131 type of the channels that name none themselves.
    /// </summary>
    public string? Type { get; init; }

    /// <summary>
    /// "I" (input), "Q" (output) or another mode for the channels that name none themselves.
    /// </summary>
    public string? Mode { get; init; }

    public IReadOnlyDictionary<string, string>? Sections { get; init; }

    public IReadOnlyDictionary<string, string>? Interfaces { get; init; }

    public IReadOnlyCollection<ChannelData>? ChannelData { get; init; }

    public IReadOnlyCollection<ChannelData>? HiddenChannelData { get; init; }
}
