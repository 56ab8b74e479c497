/*
 * Asks to confirm an action, with a "don't ask again" box preset from the stored setting. Its
 * result tells whether to go on and whether the question is to be asked again; a closed window
 * does not go on and keeps the box as it is.
 */
using Application.Messages.ProjectTree;
using Avalonia;
using Avalonia.Controls;

namespace JalmenexGaltenix.Views;

public sealed class ConfirmationWindow : DialogWindow<ConfirmationDialogResult>
{
    public ConfirmationWindow(string message, bool notAskMoreState)
        : base("Confirmation", new ConfirmationDialogResult(false, notAskMoreState))
    {
        var notAskAnymore = new CheckBox { Content = "Don't ask again", IsChecked = notAskMoreState, Margin = new Thickness(0, 12, 0, 0) };

        var body = new StackPanel { Margin = new Thickness(16) };
        body.Children.Add(Text(message));
        body.Children.Add(notAskAnymore);
        body.Children.Add(ButtonRow(
            DialogButton("Yes", () => CloseWith(new ConfirmationDialogResult(true, notAskAnymore.IsChecked == true)), isDefault: true),
            DialogButton("No", () => CloseWith(new ConfirmationDialogResult(false, notAskAnymore.IsChecked == true)), isCancel: true)));
        Content = body;
    }
}
