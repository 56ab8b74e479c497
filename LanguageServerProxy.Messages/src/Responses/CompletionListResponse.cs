/*
 * Answer to CompletionListRequest: the completion items the language server proposed.
 */
using System.Collections.Immutable;
using LanguageServerProxy.Messages.Completion;

namespace LanguageServerProxy.Messages.Responses;

public sealed class CompletionListResponse
{
    public ImmutableArray<CompletionItem> CompletionList { get; init; }
}
