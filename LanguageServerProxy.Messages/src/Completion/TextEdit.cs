/*
 * A completion edit in its older form: the lines and characters of one range and the new text.
 */
namespace LanguageServerProxy.Messages.Completion;

public sealed class TextEdit(
    uint startLine,
    uint endLine,
    uint startCharacter,
    uint endCharacter,
    string newText)
{
    public uint StartLine { get; } = startLine;

    public uint EndLine { get; } = endLine;

    public uint StartCharacter { get; } = startCharacter;

    public uint EndCharacter { get; } = endCharacter;

    public string NewText { get; } = newText;
}
