/*
 * A span of a control's text between two gateway positions.
 */
namespace LanguageServerGateway.Contract;

public sealed class Range(Position start, Position end)
{
    public Position Start { get; } = start;

    public Position End { get; } = end;
}
