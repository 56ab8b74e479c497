/*
 * One variable as the language server lists or reads it in online mode: its identifier and
 * hash, label and type, whether it has children and can be written or read, its value and its
 * forced value.
 */
namespace LanguageServerProxy.Messages.OnlineMode;

public sealed class VariableItem(
    VariableIdentifier identifier,
    string hash,
    string label,
    string? detail,
    bool? children,
    bool? writable,
    bool? readable,
    string? value,
    string? fixValue)
{
    public VariableIdentifier Identifier { get; } = identifier;

    public string Hash { get; } = hash;

    public string Label { get; } = label;

    public string? Detail { get; } = detail;

    public bool? Children { get; } = children;

    public bool? Writable { get; } = writable;

    public bool? Readable { get; } = readable;

    public string? Value { get; } = value;

    public string? FixValue { get; } = fixValue;
}
