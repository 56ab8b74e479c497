/*
 * Answer to ChangeDocumentCommand: the semantic highlighting of the changed text.
 */
using LanguageServerProxy.Messages.Responses;

namespace LanguageServerProxy.Messages.CommandResults;

public sealed class ChangeDocumentResult
{
    public RedrawHighlight Highlights { get; init; }
}
