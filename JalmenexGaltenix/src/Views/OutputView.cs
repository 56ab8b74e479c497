/*
 * The Output tool's view: the log text, read-only, kept scrolled to its end.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Threading;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Views;

public sealed class OutputView : UserControl
{
    public OutputView()
    {
        var text = new TextBox
        {
            IsReadOnly = true,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            FontFamily = new FontFamily("monospace"),
            [!TextBox.TextProperty] = new Binding(nameof(OutputPresenter.Text))
        };
        text.PropertyChanged += (_, e) =>
        {
            // The caret goes to the end once the new text is laid out: the view scrolls down to the
            // last (wrapped) line.
            if (e.Property == TextBox.TextProperty)
                Dispatcher.UIThread.Post(() => text.CaretIndex = text.Text?.Length ?? 0, DispatcherPriority.Background);
        };
        Content = text;
    }
}
