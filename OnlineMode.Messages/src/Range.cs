/*
 * A span of a document between two online-mode positions.
 */
namespace OnlineMode.Messages;

public sealed class Range(Position start, Position end)
{
    public Position Start { get; } = start;

    public Position End { get; } = end;
}
