/*
 * The Properties tool's view: the caption and the name/value rows of the picked item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Views;

public sealed class PropertiesView : UserControl
{
    public PropertiesView()
    {
        var caption = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            Margin = new Thickness(4),
            [!TextBlock.TextProperty] = new Binding(nameof(PropertiesPresenter.Caption))
        };
        // Builds one grid per PropertyRow. Name and value are assigned rather than bound, so a row
        // shows the values it had when it was built. A null row gives empty text.
        var rows = new ItemsControl
        {
            [!ItemsControl.ItemsSourceProperty] = new Binding(nameof(PropertiesPresenter.Rows)),
            ItemTemplate = new FuncDataTemplate<PropertiesPresenter.PropertyRow>((row, _) =>
            {
                // The name column is 120 pixels wide; the value takes the rest of the width and
                // wraps.
                var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("120,*"), Margin = new Thickness(4, 1) };
                var value = new TextBlock { Text = row?.Value, TextWrapping = TextWrapping.Wrap };
                Grid.SetColumn(value, 1);
                grid.Children.Add(new TextBlock { Text = row?.Name, Foreground = Brushes.Gray });
                grid.Children.Add(value);
                return grid;
            })
        };
        // The caption is docked to the top. The ScrollViewer, added last, fills the remaining
        // space, so only the rows scroll.
        var panel = new DockPanel();
        DockPanel.SetDock(caption, Avalonia.Controls.Dock.Top);
        panel.Children.Add(caption);
        panel.Children.Add(new ScrollViewer { Content = rows });
        Content = panel;
    }
}
