/*
 * Closes a document on the language server; Uri, when given, is used instead of the one built
 * from Identifier.
 */
namespace LanguageServerProxy.Messages;

public sealed class ProgramClosedV2 : ILanguageServerMessage
{
    public DocumentIdentifier Identifier { get; init; }

    public string? Uri { get; init; }
}
