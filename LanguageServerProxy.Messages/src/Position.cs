/*
 * A place in a document as the proxy messages carry it: zero-based line and character.
 */
namespace LanguageServerProxy.Messages;

public readonly struct Position(uint line, uint character)
{
    public uint Line { get; } = line;

    public uint Character { get; } = character;
}
