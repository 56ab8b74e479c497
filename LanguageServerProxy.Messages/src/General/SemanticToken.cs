/*
 * One highlighted token at an absolute place: line, column, length, token type index and
 * modifier bits.
 */
namespace LanguageServerProxy.Messages.General;

public sealed class SemanticToken(uint line, uint column, uint length, uint type, uint modifiers)
{
    public uint Line { get; } = line;

    public uint Column { get; } = column;

    public uint Length { get; } = length;

    public uint Type { get; } = type;

    public uint Modifiers { get; } = modifiers;
}
