/*
 * The converters of the CompletionBox theme: IsNotEmpty opens the popup while the completion list
 * has items (clearing the list is what closes it), and KindGlyph shows an item's icon key (the
 * name of its kind, e.g. "Variable", "FunctionBlock", "Keywords") as a short glyph made of the
 * key's capital letters, at most two ("V", "FB", "K"); no icon assets exist.
 */
using Avalonia.Data.Converters;

namespace Galtenix.Themes.Controls.CompletionBox;

public static class CompletionBoxConverters
{
    public static readonly IValueConverter IsNotEmpty = new FuncValueConverter<int, bool>(count => count > 0);

    public static readonly IValueConverter KindGlyph = new FuncValueConverter<string?, string>(key =>
        string.IsNullOrEmpty(key)
            ? "•"
            : new string(key.Where(char.IsUpper).Take(2).ToArray()) is { Length: > 0 } capitals
                ? capitals
                : key[..1].ToUpperInvariant());
}
