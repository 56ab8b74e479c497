/*
 * A place in a document as plug-in commands carry it: zero-based line and character.
 */
namespace PluginsBridge.Messages;

public sealed class DocumentPosition(uint line, uint character)
{
    public uint Line { get; } = line;

    public uint Character { get; } = character;
}
