/*
 * A value to write to a variable, named by its hash, and whether the variable is to be forced.
 */
namespace LanguageServerProxy.Messages.OnlineMode;

public sealed class PreparedOnlineVariableData
{
    public string VariableHash { get; init; }

    public string? Value { get; init; }

    public bool? Fix { get; init; }
}
