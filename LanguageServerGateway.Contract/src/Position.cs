/*
 * A place in a control's text: zero-based line and character.
 */
namespace LanguageServerGateway.Contract;

public sealed class Position(uint line, uint character)
{
    public uint Line { get; } = line;

    public uint Character { get; } = character;
}
