/*
 * Help > About: the program's components (the IDE, the compiler and build system, plug-ins,
 * extensions, core services) with their versions, grouped as the application-info job reports them.
 */
using System.Collections.Immutable;
using Application.BoundaryObjects;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace JalmenexGaltenix.Views;

/// <summary>
/// Closing the window by any means other than OK gives the default result false; OK is also the
/// cancel button, so Escape returns true as well.
/// </summary>
public sealed class AboutWindow : DialogWindow<bool>
{
    public AboutWindow(string ideVersion, ImmutableArray<ApplicationComponentData> components) : base("About Galtenix IDE", false)
    {
        var body = new StackPanel { Margin = new Thickness(16), Spacing = 4 };
        body.Children.Add(new TextBlock { Text = "Galtenix IDE", FontSize = 20, FontWeight = FontWeight.Bold });
        body.Children.Add(new TextBlock { Text = $"Version {ideVersion}", Margin = new Thickness(0, 0, 0, 8) });

        // GroupBy gathers every component with the same GroupName into one group, even when they
        // are not adjacent; groups follow the order in which each name first appears, and members
        // keep their input order.
        foreach (var group in components.GroupBy(component => component.GroupName))
        {
            body.Children.Add(new TextBlock { Text = group.Key, FontWeight = FontWeight.SemiBold, Margin = new Thickness(0, 8, 0, 2) });
            // The name column sizes to its widest name ("Auto") and versions take the remaining
            // width; the 12-unit left margin indents the grid under its group heading.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), ColumnSpacing = 24, Margin = new Thickness(12, 0, 0, 0) };
            // The row counter restarts for each group because every group gets its own grid.
            var row = 0;
            foreach (var component in group)
            {
                // A row definition is added before the pair is placed, so row index `row` always
                // exists in this grid.
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                var name = new TextBlock { Text = component.Name };
                var version = new TextBlock { Text = component.Version };
                Grid.SetRow(name, row);
                Grid.SetRow(version, row);
                Grid.SetColumn(version, 1);
                grid.Children.Add(name);
                grid.Children.Add(version);
                row++;
            }
            body.Children.Add(grid);
        }

        body.Children.Add(ButtonRow(DialogButton("OK", () => CloseWith(true), isDefault: true, isCancel: true)));
        // MaxHeight makes a long component list scroll instead of growing the window past 700; the
        // base class sizes the window to this content.
        Content = new ScrollViewer { Content = body, MaxHeight = 700 };
    }
}
