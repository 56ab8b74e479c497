/*
 * Asks the language server for completions at a place of a document, telling it the character
 * before the caret; OnCompletionReceived gets the items. Uri, when given, is used instead of the
 * one built from Identifier.
 */
using System.Collections.Immutable;
using LanguageServerProxy.Messages.Completion;

namespace LanguageServerProxy.Messages.Requests;

public sealed class RequestCompletionListV2 : ILanguageServerMessage
{
    public DocumentIdentifier Identifier { get; init; }

    public string? Uri { get; init; }

    public uint LineNumber { get; init; }

    public uint Offset { get; init; }

    public char LastCharacterBeforeCaret { get; init; }

    public Func<ImmutableArray<CompletionItem>, Task> OnCompletionReceived { get; init; }
}
