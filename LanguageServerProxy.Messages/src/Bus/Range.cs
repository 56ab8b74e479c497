/*
 * A span of a document between two bus positions.
 */
namespace LanguageServerProxy.Bus.Messages;

public sealed class Range(Position start, Position end)
{
    public Position Start { get; } = start;

    public Position End { get; } = end;
}
