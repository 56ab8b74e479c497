/*
 * The configurator-device selection view of the import-tags job
 * (ShowConfiguratorDeviceSelectionView): the project's configurator devices by name; OK (or a
 * double-click) hands back the chosen one's id, Cancel (or closing the window) none.
 */
using Avalonia;
using Avalonia.Controls;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Views;

public sealed class ProjectTreeConfiguratorDeviceSelectionDialog : DialogWindow<Guid?>
{
    public ProjectTreeConfiguratorDeviceSelectionDialog(IReadOnlyList<(Guid UniqueId, string Name)> devices)
        : base(ProjectTreeTexts.SelectConfiguratorDeviceTitle, null)
    {
        var list = new ListBox
        {
            ItemsSource = devices.Select(device => device.Name).ToList(),
            SelectionMode = SelectionMode.Single,
            MaxHeight = 360,
            Margin = new Thickness(0, 8, 0, 0)
        };
        var ok = DialogButton(ProjectTreeTexts.Ok, Accept, isDefault: true);
        ok.IsEnabled = false;
        list.SelectionChanged += (_, _) => ok.IsEnabled = list.SelectedIndex >= 0;
        list.DoubleTapped += (_, _) => Accept();

        var body = new StackPanel { Margin = new Thickness(16) };
        body.Children.Add(Text(devices.Count == 0 ? ProjectTreeTexts.NoConfiguratorDevices : ProjectTreeTexts.SelectConfiguratorDeviceHint));
        body.Children.Add(list);
        body.Children.Add(ButtonRow(ok, DialogButton(ProjectTreeTexts.Cancel, () => CloseWith(null), isCancel: true)));
        Content = body;

        void Accept()
        {
            if (list.SelectedIndex >= 0)
                CloseWith(devices[list.SelectedIndex].UniqueId);
        }
    }
}
