/*
 * The view of an EditorPresenter (found by the plug-in's view locator); its content is
 * EditorView.axaml.
 */
using Avalonia.Controls;

namespace StandardComponentEditor.Infrastructure.Details.Views;

public partial class EditorView : UserControl
{
    public EditorView()
    {
        InitializeComponent();
    }
}
