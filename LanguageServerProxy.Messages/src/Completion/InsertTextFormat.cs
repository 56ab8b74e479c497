/*
 * Whether a completion's insert text is plain text or a snippet.
 */
namespace LanguageServerProxy.Messages.Completion;

public enum InsertTextFormat
{
    PlainText,
    Snippet
}
