/*
 * Tells the language server the whole new text of an open document; when OnSuccess is given the
 * new semantic highlighting is requested and passed to it.
 */
using LanguageServerProxy.Messages.Responses;

namespace LanguageServerProxy.Messages;

public sealed class SourceCodeChangedV2 : ILanguageServerMessage
{
    public DocumentIdentifier Identifier { get; init; }

    public string Content { get; init; }

    public Func<RedrawHighlight, Task>? OnSuccess { get; init; }

    public Func<Task>? OnFailure { get; init; }
}
