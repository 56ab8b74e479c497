/*
 * A place in a plug-in's document: zero-based line and character.
 */
namespace EditorModule.Messages.OnlineMode;

public sealed class DocumentPosition
{
    public uint Line { get; init; }

    public uint Character { get; init; }
}
