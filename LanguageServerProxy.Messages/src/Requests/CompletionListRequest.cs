/*
 * Asks the language server for completions at a place of a document; OnSuccess gets the list,
 * OnFailureV2 runs when the request fails or times out.
 */
using LanguageServerProxy.Messages.Responses;

namespace LanguageServerProxy.Messages.Requests;

public sealed class CompletionListRequest : ILanguageServerMessage
{
    public DocumentIdentifier Identifier { get; init; }

    public uint LineNumber { get; init; }

    public uint Offset { get; init; }

    public char LastCharacterBeforeCaret { get; init; }

    public Func<CompletionListResponse, Task> OnSuccess { get; init; }

    public Func<Task> OnFailureV2 { get; init; }
}
