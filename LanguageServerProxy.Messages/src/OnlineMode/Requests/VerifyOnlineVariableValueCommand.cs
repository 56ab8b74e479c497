/*
 * Asks the language server whether a value can be written to a listed variable, without writing
 * it.
 */
namespace LanguageServerProxy.Messages.OnlineMode.Requests;

public sealed class VerifyOnlineVariableValueCommand : Command
{
    public int SessionId { get; init; }

    public string VariableHash { get; init; }

    public string Value { get; init; }

    public bool? Fix { get; init; }
}
