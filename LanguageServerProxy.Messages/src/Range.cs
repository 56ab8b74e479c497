/*
 * A span of a document between two proxy positions.
 */
namespace LanguageServerProxy.Messages;

public readonly struct Range(Position start, Position end)
{
    public Position Start { get; } = start;

    public Position End { get; } = end;
}
