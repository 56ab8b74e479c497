/*
 * A completion edit: the new text with one range, or separate ranges for inserting and for
 * replacing; each range may be missing.
 */
namespace LanguageServerProxy.Messages.Completion;

public sealed class TextEditV2(string newText, Range? range, Range? insertRange, Range? replaceRange)
{
    public string NewText { get; } = newText;

    public Range? Range { get; } = range;

    public Range? InsertRange { get; } = insertRange;

    public Range? ReplaceRange { get; } = replaceRange;
}
