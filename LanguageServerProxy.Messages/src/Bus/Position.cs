/*
 * A place in a document as the proxy's bus messages carry it: zero-based line and character.
 */
namespace LanguageServerProxy.Bus.Messages;

public sealed class Position(uint line, uint character)
{
    public uint Line { get; } = line;

    public uint Character { get; } = character;
}
