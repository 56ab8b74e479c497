/*
 * The semantic highlighting of a document: its tokens in absolute positions.
 */
using System.Collections.Immutable;
using LanguageServerProxy.Messages.General;

namespace LanguageServerProxy.Messages.Responses;

public sealed class RedrawHighlight(ImmutableArray<SemanticToken> tokens)
{
    public ImmutableArray<SemanticToken> Tokens { get; } = tokens;
}
