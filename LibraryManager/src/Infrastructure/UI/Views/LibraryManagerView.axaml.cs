/*
 * Code-behind that loads the markup switching between package list and detail.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace LibraryManager.Infrastructure.UI.Views;

public partial class LibraryManagerView : UserControl
{
    public LibraryManagerView()
    {
        InitializeComponent();
    }
}
