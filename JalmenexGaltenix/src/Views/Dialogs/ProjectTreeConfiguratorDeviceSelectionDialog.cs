/*
 * The configurator-device selection view of the import-tags job
 * (ShowConfiguratorDeviceSelectionView): the project's configurator devices by name; OK (or a
 * double-click) hands back the chosen one's id, Cancel (or closing the window) none.
 */
using Avalonia.Controls;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Infrastructure.Views.Dialogs;

public sealed class ProjectTreeConfiguratorDeviceSelectionDialog : Window
{
    private readonly IReadOnlyList<(Guid UniqueId, string Name)> _devices;
    private readonly ListBox _list;

    public ProjectTreeConfiguratorDeviceSelectionDialog(IReadOnlyList<(Guid UniqueId, string Name)> devices)
    {
        ProjectTreeDialogs.Prepare(this, ProjectTreeTexts.SelectConfiguratorDeviceTitle);
        _devices = devices;

        _list = new ListBox { ItemsSource = devices.Select(device => device.Name).ToList(), SelectionMode = SelectionMode.Single, MaxHeight = 360 };
        var ok = ProjectTreeDialogs.Button(ProjectTreeTexts.Ok, Accept, isDefault: true);
        ok.IsEnabled = false;
        _list.SelectionChanged += (_, _) => ok.IsEnabled = _list.SelectedIndex >= 0;
        _list.DoubleTapped += (_, _) => Accept();

        Content = ProjectTreeDialogs.Body(
            ProjectTreeDialogs.Text(devices.Count == 0 ? ProjectTreeTexts.NoConfiguratorDevices : ProjectTreeTexts.SelectConfiguratorDeviceHint),
            _list,
            ProjectTreeDialogs.ButtonRow(ok, ProjectTreeDialogs.Button(ProjectTreeTexts.Cancel, Close, isCancel: true)));
    }

    public Guid? Result { get; private set; }

    private void Accept()
    {
        if (_list.SelectedIndex < 0)
            return;

        Result = _devices[_list.SelectedIndex].UniqueId;
        Close();
    }
}
