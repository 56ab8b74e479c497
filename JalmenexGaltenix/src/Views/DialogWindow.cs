/*
 * Base of the shell's dialog windows: a plain, centred window that ends with a result. ShowAsync
 * shows it modally over the owner when there is a visible one, else as a window of its own, and
 * completes with the result set by Close(result) (the default result when the user closes the
 * window otherwise). Helpers build the button row the dialogs share.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace JalmenexGaltenix.Views;

public abstract class DialogWindow<TResult> : Window
{
    private readonly TaskCompletionSource<TResult> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly TResult _defaultResult;
    private bool _closedWithResult;

    protected DialogWindow(string title, TResult defaultResult)
    {
        _defaultResult = defaultResult;
        Title = title;
        SizeToContent = SizeToContent.WidthAndHeight;
        MinWidth = 360;
        MaxWidth = 900;
        CanResize = false;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Closed += (_, _) => _result.TrySetResult(_defaultResult);
    }

    public Task<TResult> ShowAsync(Window? owner)
    {
        if (owner is { IsVisible: true })
            ShowDialog(owner);
        else
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Show();
        }

        return _result.Task;
    }

    protected void CloseWith(TResult result)
    {
        if (_closedWithResult)
            return;

        _closedWithResult = true;
        _result.TrySetResult(result);
        Close();
    }

    protected static Button DialogButton(string text, Action onClick, bool isDefault = false, bool isCancel = false)
    {
        var button = new Button
        {
            Content = text,
            MinWidth = 80,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            IsDefault = isDefault,
            IsCancel = isCancel
        };
        button.Click += (_, _) => onClick();
        return button;
    }

    protected static StackPanel ButtonRow(params Control[] buttons)
    {
        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Spacing = 8,
            Margin = new Thickness(0, 16, 0, 0)
        };
        row.Children.AddRange(buttons);
        return row;
    }

    protected static TextBlock Text(string text) =>
        new() { Text = text, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 820 };
}
