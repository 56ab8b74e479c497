/*
 * Asks what to do with editor tabs that hold unsaved changes before the job goes on: it lists the
 * tabs' titles. Its result: true to save them, false to go on without saving, null (Cancel or a
 * closed window) to stop the job.
 */
using Avalonia;
using Avalonia.Controls;

namespace JalmenexGaltenix.Views;

public sealed class SaveUnsavedTabsWindow : DialogWindow<bool?>
{
    public SaveUnsavedTabsWindow(string message, IEnumerable<string> tabTitles) : base("Unsaved changes", null)
    {
        var body = new StackPanel { Margin = new Thickness(16) };
        body.Children.Add(Text(message));
        body.Children.Add(new ListBox
        {
            ItemsSource = tabTitles.ToList(),
            MaxHeight = 240,
            Margin = new Thickness(0, 8, 0, 0)
        });
        body.Children.Add(ButtonRow(
            DialogButton("Save", () => CloseWith(true), isDefault: true),
            DialogButton("Don't save", () => CloseWith(false)),
            DialogButton("Cancel", () => CloseWith(null), isCancel: true)));
        Content = body;
    }
}
