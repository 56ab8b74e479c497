/*
 * Code-behind for the dialog markup, whose text and checkbox bind by name at runtime to
 * LibraryName and DontAskAgain on the caller's DataContext.
 */
using Avalonia.Controls;

namespace LibraryManager.Infrastructure.UI.Views.Dialogs;

public partial class RemoveLibraryDialog : Window
{
    public RemoveLibraryDialog()
    {
        // Loads the markup, which wires the two buttons to the handlers below.
        InitializeComponent();
    }

    private void OnNoClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // The value passed to Close becomes the result of ShowDialog.
        Close(false);
    }

    private void OnYesClick(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        Close(true);
    }
}
