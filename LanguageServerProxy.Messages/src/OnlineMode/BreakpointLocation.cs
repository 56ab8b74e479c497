/*
 * A range of a file where a breakpoint can be set.
 */
namespace LanguageServerProxy.Messages.OnlineMode;

public sealed class BreakpointLocation
{
    public Range Range { get; init; }

    public string FileName { get; init; }
}
