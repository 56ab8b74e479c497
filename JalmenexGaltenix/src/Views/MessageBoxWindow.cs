/*
 * The message box: a header (or the window title), the text, an information or warning mark and
 * the buttons of MessageData (OK; Yes/No; Yes/No/Cancel). Its result: true for OK or Yes, false for
 * No, null for Cancel or a closed window.
 */
using Application.Messages;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace JalmenexGaltenix.Views;

public sealed class MessageBoxWindow : DialogWindow<bool?>
{
    public MessageBoxWindow(MessageData data) : base(data.Header ?? "Galtenix IDE", null)
    {
        var mark = new TextBlock
        {
            Text = data.Image == MessageBoxImages.Warning ? "⚠" : "ℹ",
            FontSize = 28,
            Foreground = data.Image == MessageBoxImages.Warning ? Brushes.DarkOrange : Brushes.SteelBlue,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 12, 0)
        };

        var buttons = data.Buttons switch
        {
            MessageBoxButtons.YesNo => ButtonRow(
                DialogButton("Yes", () => CloseWith(true), isDefault: true),
                DialogButton("No", () => CloseWith(false), isCancel: true)),
            MessageBoxButtons.YesNoCancel => ButtonRow(
                DialogButton("Yes", () => CloseWith(true), isDefault: true),
                DialogButton("No", () => CloseWith(false)),
                DialogButton("Cancel", () => CloseWith(null), isCancel: true)),
            _ => ButtonRow(DialogButton("OK", () => CloseWith(true), isDefault: true, isCancel: true))
        };

        var body = new DockPanel { Margin = new Thickness(16) };
        DockPanel.SetDock(buttons, Avalonia.Controls.Dock.Bottom);
        DockPanel.SetDock(mark, Avalonia.Controls.Dock.Left);
        body.Children.Add(buttons);
        body.Children.Add(mark);
        body.Children.Add(Text(data.Content));
        Content = body;
    }
}
