/*
 * A breakpoint as the plug-ins report it on the bus: the component and file it is in, its line
 * and offset, and whether it is enabled.
 */
namespace PluginsBridge.Messages;

public sealed class Breakpoint
{
    public Guid ComponentUId { get; init; }

    public string FileName { get; init; }

    public uint LineNumber { get; init; }

    public uint Offset { get; init; }

    public bool IsEnabled { get; init; }
}
