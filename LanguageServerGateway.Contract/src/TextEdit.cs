/*
 * The text a completion puts in and where: one range, or separate ranges for inserting and for
 * replacing; each range may be missing.
 */
namespace LanguageServerGateway.Contract;

public sealed class TextEdit(string newText, Range? range, Range? insertRange, Range? replaceRange)
{
    public string NewText { get; } = newText;

    public Range? Range { get; } = range;

    public Range? InsertRange { get; } = insertRange;

    public Range? ReplaceRange { get; } = replaceRange;
}
