/*
 * A breakpoint the language server has set: its server id, file, line and offset.
 */
namespace LanguageServerProxy.Messages.OnlineMode;

public sealed class Breakpoint
{
    public int BreakpointId { get; init; }

    public string FileName { get; init; }

    public uint LineNumber { get; init; }

    public uint Offset { get; init; }
}
