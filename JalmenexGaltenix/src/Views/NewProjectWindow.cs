/*
 * The new-project view: the device target (a package of the Targets folder), its hardware
 * modification, the authors and the project file to create (typed or chosen with Browse; the
 * .galtenix extension is added when missing). Choosing a target reads its id and modifications.
 * Its result holds the entries, or null when cancelled.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace JalmenexGaltenix.Views;

/// <summary>
/// ProjectFileName always ends in .galtenix; TargetUId is empty when describing the target failed;
/// ModificationName is empty when none is selected.
/// </summary>
public sealed record NewProjectEntries(string ProjectFileName, string TargetFileName, string TargetUId, string ModificationName, string Authors);

/// <summary>
/// The value describeTarget yields for a target name: its id and the hardware modifications to
/// choose from.
/// </summary>
public sealed record TargetSummary(string TargetUId, IReadOnlyList<string> Modifications);

public sealed class NewProjectWindow : DialogWindow<NewProjectEntries?>
{
    /// <summary>
    /// Cleared on every target change and set only when describeTarget succeeds; Create reads it as
    /// it stands.
    /// </summary>
    private string _targetUId = string.Empty;

    public NewProjectWindow(IReadOnlyList<string> targetNames, Func<string, Task<TargetSummary>> describeTarget) : base("New project", null)
    {
        var target = new ComboBox { ItemsSource = targetNames, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch };
        var modification = new ComboBox { HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch };
        // The authors box is preset to the operating system's user name.
        var authors = new TextBox { Text = Environment.UserName };
        var projectFile = new TextBox { Watermark = "project file (.galtenix)" };
        // The async lambda runs as the click's Action; a cancelled picker or a result without a
        // local path leaves the typed text unchanged.
        var browse = DialogButton("Browse…", async () =>
        {
            var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Project file",
                DefaultExtension = "galtenix",
                SuggestedFileName = "Project.galtenix",
                FileTypeChoices = [new FilePickerFileType("Galtenix project") { Patterns = ["*.galtenix"] }]
            });
            if (file?.TryGetLocalPath() is { } path)
                projectFile.Text = path;
        });
        var error = new TextBlock { Foreground = Avalonia.Media.Brushes.Firebrick };

        target.SelectionChanged += async (_, _) =>
        {
            // Clearing the list and the id first keeps the previous target's id and modifications
            // from lingering when the new target fails.
            modification.ItemsSource = null;
            _targetUId = string.Empty;
            if (target.SelectedItem is not string name)
                return;
            try
            {
                var summary = await describeTarget(name);
                _targetUId = summary.TargetUId;
                modification.ItemsSource = summary.Modifications;
                // The first modification is preselected; -1 leaves nothing selected when the
                // target has none.
                modification.SelectedIndex = summary.Modifications.Count > 0 ? 0 : -1;
                error.Text = string.Empty;
            }
            catch (Exception exception)
            {
                // The message is shown in red; the id stays empty and the modification list stays
                // cleared.
                error.Text = exception.Message;
            }
        };
        // Setting SelectedIndex after the handler is attached fires it, so the first target is
        // described as soon as the window is built.
        if (targetNames.Count > 0)
            target.SelectedIndex = 0;

        // Browse is docked right and added first, so the file box, added last, takes the rest of
        // the row.
        var fileRow = new DockPanel();
        DockPanel.SetDock(browse, Avalonia.Controls.Dock.Right);
        browse.Margin = new Thickness(8, 0, 0, 0);
        fileRow.Children.Add(browse);
        fileRow.Children.Add(projectFile);

        // Labels size to the longest one, and every input spans a fixed 360-wide second column.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,360"), RowSpacing = 6, ColumnSpacing = 12 };
        var rows = new (string label, Control control)[]
        {
            ("Target", target), ("Modification", modification), ("Authors", authors), ("Project file", fileRow)
        };
        for (var i = 0; i < rows.Length; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var label = new TextBlock { Text = rows[i].label, VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center };
            Grid.SetRow(label, i);
            Grid.SetRow(rows[i].control, i);
            Grid.SetColumn(rows[i].control, 1);
            grid.Children.Add(label);
            grid.Children.Add(rows[i].control);
        }

        var body = new StackPanel { Margin = new Thickness(16), Spacing = 8 };
        body.Children.Add(grid);
        body.Children.Add(error);
        body.Children.Add(ButtonRow(
            DialogButton("Create", () =>
            {
                // Checks run in order, target before file, and show one message at a time; the
                // extension test ignores case, so "Plant" becomes "Plant.galtenix",
                // "Plant.GALTENIX" stays as it is, and "Plant.txt" becomes "Plant.txt.galtenix".
                var fileName = projectFile.Text?.Trim() ?? string.Empty;
                if (target.SelectedItem is not string targetName)
                    error.Text = "Choose a device target.";
                else if (fileName.Length == 0)
                    error.Text = "Enter the project file.";
                else
                    CloseWith(new NewProjectEntries(
                        string.Equals(Path.GetExtension(fileName), ".galtenix", StringComparison.OrdinalIgnoreCase) ? fileName : fileName + ".galtenix",
                        targetName,
                        _targetUId,
                        modification.SelectedItem as string ?? string.Empty,
                        authors.Text ?? string.Empty));
            }, isDefault: true),
            DialogButton("Cancel", () => CloseWith(null), isCancel: true)));
        Content = body;
    }
}
