/*
 * Shows a dash (or the converter parameter, when given) in place of a null, empty or blank text,
 * so an empty metadata value still shows something. Other values pass through as text.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace LibraryManager.Infrastructure.UI.Converters;

public sealed class EmptyStringFallbackConverter : IValueConverter
{
    private const string Fallback = "—";

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value?.ToString() is { } text && !string.IsNullOrWhiteSpace(text) ? text : parameter as string ?? Fallback;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
