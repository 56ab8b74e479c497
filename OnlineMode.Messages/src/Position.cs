/*
 * A place in a document as the online-mode messages carry it: zero-based line and character.
 */
namespace OnlineMode.Messages;

public sealed class Position(uint line, uint character)
{
    public uint Line { get; } = line;

    public uint Character { get; } = character;
}
