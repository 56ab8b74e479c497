/*
 * The progress window of a long operation: its title and a running progress bar. The operation
 * closes it (CloseOperationProgressWindowCommand); the user cannot.
 */
using Avalonia;
using Avalonia.Controls;

namespace JalmenexGaltenix.Views;

public sealed class ProgressWindow : DialogWindow<bool>
{
    private bool _canClose;

    public ProgressWindow(string title) : base(title, false)
    {
        var body = new StackPanel { Margin = new Thickness(16), Spacing = 12, Width = 360 };
        body.Children.Add(Text(title));
        body.Children.Add(new ProgressBar { IsIndeterminate = true });
        Content = body;
        Closing += (_, e) => e.Cancel = !_canClose;
    }

    public void Finish()
    {
        _canClose = true;
        CloseWith(true);
    }
}
