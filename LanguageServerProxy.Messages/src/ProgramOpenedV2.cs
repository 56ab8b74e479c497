/*
 * Opens a document on the language server with its text and language; Uri, when given, is used
 * instead of the one built from Identifier.
 */
namespace LanguageServerProxy.Messages;

public sealed class ProgramOpenedV2 : ILanguageServerMessage
{
    public DocumentIdentifier Identifier { get; init; }

    public string? Uri { get; init; }

    public string Content { get; init; }

    public string LanguageId { get; init; }
}
