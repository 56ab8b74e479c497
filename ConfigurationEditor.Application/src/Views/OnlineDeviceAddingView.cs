/*
 * The view of the device adding tab (OnlineDeviceAddingPresenter), built in code from stock
 * controls: where to search (TCP range, one TCP address, USB ports) with search and cancel, the
 * found devices (several can be chosen) with their catalogue template, reading a chosen device's
 * configuration and adding the chosen devices to the project; below, the offline catalogue with
 * picture, description and changes of the chosen entry, adding it, and adding a device from a
 * program file. The presenter's changes are shown on the UI thread.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using ConfigurationEditor.Application.ViewModels;

namespace ConfigurationEditor.Application.Views;

/// <summary>
/// The view keeps no data of its own besides its controls and the current presenter; Refresh reads
/// everything from the presenter again each time.
/// </summary>
internal sealed class OnlineDeviceAddingView : UserControl
{
    /// <summary>
    /// These texts are both the combo's items and the values Search and ShowModeFields switch on,
    /// so changing one changes both the display and the matching.
    /// </summary>
    private const string TcpRange = "TCP address range";
    private const string TcpAddress = "One TCP address";
    private const string Usb = "USB ports";

    private readonly ComboBox _mode = new() { ItemsSource = new[] { TcpRange, TcpAddress, Usb }, SelectedIndex = 0, MinWidth = 170 };
    private readonly TextBox _start = new() { PlaceholderText = "First IP address", Text = "127.0.0.1", MinWidth = 140 };
    private readonly TextBox _end = new() { PlaceholderText = "Last IP address", Text = "127.0.0.1", MinWidth = 140 };
    /// <summary>
    /// ShowModeFields runs only when the selection changes, so these starting visibilities must
    /// match SelectedIndex 0, the range mode.
    /// </summary>
    private readonly TextBox _address = new() { PlaceholderText = "IP address", Text = "127.0.0.1", MinWidth = 140, IsVisible = false };
    private readonly Button _search = new() { Content = "Search" };
    private readonly Button _cancel = new() { Content = "Cancel", IsEnabled = false };
    /// <summary>
    /// With Toggle, a click adds an item to the choice or removes it, without modifier keys.
    /// </summary>
    private readonly ListBox _found = new() { SelectionMode = SelectionMode.Multiple | SelectionMode.Toggle, MinHeight = 120 };
    private readonly TextBlock _template = new() { TextWrapping = TextWrapping.Wrap, MaxWidth = 700 };
    private readonly Image _templateImage = new() { Width = 64, Height = 64, Margin = new Thickness(0, 0, 8, 0) };
    private readonly ListBox _catalogue = new() { MinHeight = 100 };
    private readonly TextBlock _catalogueInfo = new() { TextWrapping = TextWrapping.Wrap, MaxWidth = 700 };
    private readonly Image _catalogueImage = new() { Width = 64, Height = 64, Margin = new Thickness(0, 0, 8, 0) };
    private readonly TextBox _programFile = new() { PlaceholderText = "Program file (.prg)", MinWidth = 320 };
    private readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8, 0, 8, 8) };

    /// <summary>
    /// This is null until a presenter arrives as DataContext, and every handler checks it before
    /// use.
    /// </summary>
    private OnlineDeviceAddingPresenter? _presenter;

    public OnlineDeviceAddingView()
    {
        var readConfiguration = new Button { Content = "Read configuration" };
        var addToProject = new Button { Content = "Add to project" };
        var addFromCatalogue = new Button { Content = "Add offline device" };
        var addFromFile = new Button { Content = "Add from program file" };

        // The handlers are hooked once and reach the presenter through the field, so they follow
        // later DataContext changes.
        _mode.SelectionChanged += (_, _) => ShowModeFields();
        _search.Click += async (_, _) => await Search();
        _cancel.Click += (_, _) => _presenter?.CancelSearch();
        _found.SelectionChanged += (_, _) => ShowTemplate();
        _catalogue.SelectionChanged += (_, _) => ShowCatalogueEntry();
        readConfiguration.Click += async (_, _) =>
        {
            if (_presenter is null)
                return;
            // The chosen list is taken once per click, and each device's reading is awaited before
            // the next starts.
            foreach (var device in ChosenDevices())
                await _presenter.ReadConfiguration(device);
        };
        addToProject.Click += async (_, _) =>
        {
            if (_presenter is not null)
                await _presenter.AddToProject(ChosenDevices());
        };
        addFromCatalogue.Click += async (_, _) =>
        {
            if (_presenter is not null && _catalogue.SelectedItem is OnlineDeviceAddingPresenter.CatalogueDevice device)
                await _presenter.AddFromCatalogue(device);
        };
        addFromFile.Click += async (_, _) =>
        {
            if (_presenter is not null)
                await _presenter.AddFromProgramFile(_programFile.Text);
        };

        // The found list gets twice the share of the leftover height that the catalogue list gets.
        var layout = new Grid
        {
            Margin = new Thickness(8),
            RowDefinitions = new RowDefinitions("Auto,Auto,2*,Auto,Auto,Auto,*,Auto,Auto")
        };
        Place(layout, 0, Header("Find devices"));
        Place(layout, 1, Row(_mode, _start, _end, _address, _search, _cancel));
        Place(layout, 2, _found);
        Place(layout, 3, Row(readConfiguration, addToProject));
        Place(layout, 4, Row(_templateImage, _template));
        Place(layout, 5, Header("Offline device catalogue"));
        Place(layout, 6, _catalogue);
        Place(layout, 7, Row(_catalogueImage, _catalogueInfo));
        Place(layout, 8, Row(addFromCatalogue, _programFile, addFromFile));
        // Scrolled when the tab is lower than the rows need, so that they do not overlap; the
        // status stays in sight below them.
        DockPanel.SetDock(_status, Avalonia.Controls.Dock.Bottom);
        Content = new DockPanel { Children = { _status, new ScrollViewer { Content = layout } } };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // Unhooking first means an earlier presenter no longer refreshes this view.
        if (_presenter is not null)
            _presenter.Changed -= OnChanged;

        _presenter = DataContext as OnlineDeviceAddingPresenter;
        if (_presenter is null)
            return;

        _presenter.Changed += OnChanged;
        // The catalogue is read once for each presenter.
        _catalogue.ItemsSource = _presenter.ReadCatalogue();
        Refresh();
    }

    private async Task Search()
    {
        if (_presenter is null)
            return;

        // The buttons are switched before awaiting so that a second search cannot start meanwhile.
        // Refresh then sets them again from IsSearching.
        _search.IsEnabled = false;
        _cancel.IsEnabled = true;
        // A null or unknown mode falls through to the range search.
        var error = (string?)_mode.SelectedItem switch
        {
            TcpAddress => await _presenter.SearchTcpAddress(_address.Text),
            Usb => await _presenter.SearchUsb(),
            _ => await _presenter.SearchTcpRange(_start.Text, _end.Text)
        };
        Refresh();
        // The error is written after Refresh so that the presenter's Status, which Refresh writes
        // into the same text block, does not cover it.
        if (error is not null)
            _status.Text = error;
    }

    private void OnChanged()
    {
        // Changed may be raised off the UI thread; in that case Refresh is posted there instead of
        // run directly.
        if (Dispatcher.UIThread.CheckAccess())
            Refresh();
        else
            Dispatcher.UIThread.Post(Refresh);
    }

    private void Refresh()
    {
        if (_presenter is null)
            return;

        // The chosen devices are saved before ItemsSource is replaced and chosen again afterwards
        // wherever the presenter still lists them, compared by the items' equality.
        var chosen = ChosenDevices().ToHashSet();
        _found.ItemsSource = _presenter.Found.ToList();
        foreach (var device in _presenter.Found.Where(chosen.Contains))
            if (_found.SelectedItems?.Contains(device) == false)
                _found.SelectedItems.Add(device);

        _search.IsEnabled = !_presenter.IsSearching;
        _cancel.IsEnabled = _presenter.IsSearching;
        _status.Text = _presenter.Status;
        ShowTemplate();
    }

    private void ShowModeFields()
    {
        var mode = (string?)_mode.SelectedItem;
        _start.IsVisible = _end.IsVisible = mode == TcpRange;
        _address.IsVisible = mode == TcpAddress;
    }

    private void ShowTemplate()
    {
        // Only the list's SelectedItem is described, even when several devices are chosen.
        var template = (_found.SelectedItem as OnlineDeviceAddingPresenter.FoundDevice)?.Template;
        _templateImage.Source = template?.Image;
        // There are three cases: nothing selected gives empty text, a device without a catalogue
        // entry gives a notice, and otherwise the entry's text is shown. Trim drops the blank line
        // an empty last part would leave.
        _template.Text = template is null
            ? _found.SelectedItem is null ? string.Empty : "The catalogue has no entry for this device."
            : $"Catalogue: {template.Name} {template.FirmwareVersion}\n{template.AboutDevice}\n{template.WhatsNew}".Trim();
    }

    private void ShowCatalogueEntry()
    {
        var device = (_catalogue.SelectedItem as OnlineDeviceAddingPresenter.CatalogueDevice)?.Info;
        _catalogueImage.Source = device?.Image;
        _catalogueInfo.Text = device is null
            ? string.Empty
            : $"{device.Name} {device.FirmwareVersion}\n{device.AboutDevice}\n{device.WhatsNew}".Trim();
    }

    /// <summary>
    /// A missing SelectedItems collection gives an empty list, so callers never see null.
    /// </summary>
    private List<OnlineDeviceAddingPresenter.FoundDevice> ChosenDevices() =>
        _found.SelectedItems?.OfType<OnlineDeviceAddingPresenter.FoundDevice>().ToList() ?? [];

    private static TextBlock Header(string text) =>
        new() { Text = text, FontWeight = FontWeight.Bold, Margin = new Thickness(0, 8, 0, 4) };

    private static StackPanel Row(params Control[] controls)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6, Margin = new Thickness(0, 4) };
        foreach (var control in controls)
        {
            // Each control is centred vertically so that text boxes, buttons and images of
            // different heights line up in the row.
            control.VerticalAlignment = VerticalAlignment.Center;
            row.Children.Add(control);
        }

        return row;
    }

    private static void Place(Grid grid, int row, Control control)
    {
        // The row is set before the control is added, and the grid lays the control out in that
        // row.
        Grid.SetRow(control, row);
        grid.Children.Add(control);
    }
}
