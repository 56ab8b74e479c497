/*
 * Where a breakpoint is to be set or removed: file, line and offset.
 */
namespace LanguageServerProxy.Messages.OnlineMode;

public sealed class BreakpointParameters
{
    public string FileName { get; init; }

    public uint LineNumber { get; init; }

    public uint Offset { get; init; }
}
