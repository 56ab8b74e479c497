/*
 * The view of a configurator device's parameter tree tab (ParameterTreePresenter), built in code
 * from stock controls: the device's connection and online state, the device commands (connect,
 * disconnect, read all, read selected, write prepared values, reboot, polling, cancel, save,
 * revert), the tree of catalogues and parameters (each parameter with its device value and, after
 * an arrow, its prepared value) and the chosen parameter's details with an editor for its prepared
 * value (a list for enums, a check box for flags, text checked on Prepare for the rest) and the
 * reason a value is refused. The presenter's changes are shown on the UI thread.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using ConfigurationEditor.Application.ViewModels;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Views;

/// <summary>
/// Turns the presenter set as DataContext into a control tree built in code and keeps it in step
/// with that presenter. OnDataContextChanged moves the Changed and TreeChanged subscriptions to the
/// new presenter. TreeChanged rebuilds every tree item, while Changed only rewrites texts, headers
/// and the editor; both are run on the UI thread through Ui. Each tree item carries its catalogue
/// or parameter in Tag, which Selected and SelectedParameters read back. ShowSelected raises
/// _showing so that its own writes to the list and check box are not sent back as prepared values.
/// </summary>
internal sealed class ParameterTreeView : UserControl
{
    private readonly TextBlock _device = new() { FontWeight = FontWeight.Bold };
    private readonly TextBlock _connection = new();
    private readonly Button _poll = new() { Content = "Start polling" };
    private readonly TreeView _tree = new();
    /// <summary>
    /// Filled by CatalogueItem and cleared by BuildTree, so Refresh can rewrite headers on the
    /// existing items without replacing them; if one parameter sits in two catalogues, the last
    /// item built wins the key.
    /// </summary>
    private readonly Dictionary<Parameter, TreeViewItem> _parameterItems = [];
    private readonly TextBlock _details = new() { TextWrapping = TextWrapping.Wrap };
    private readonly TextBox _value = new() { PlaceholderText = "Value to write" };
    private readonly ComboBox _option = new() { MinWidth = 200 };
    private readonly CheckBox _flag = new() { Content = "On" };
    private readonly Button _prepare = new() { Content = "Prepare" };
    private readonly Button _clear = new() { Content = "Clear prepared value" };
    private readonly TextBlock _error = new() { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap };
    private readonly TextBlock _status = new() { TextWrapping = TextWrapping.Wrap };

    private ParameterTreePresenter? _presenter;
    /// <summary>
    /// True only while ShowSelected runs; the list and check box handlers test it so that values
    /// set from the model do not call Prepare.
    /// </summary>
    private bool _showing;

    public ParameterTreeView()
    {
        // Connect, disconnect and cancel return Task.CompletedTask after the call, so every button
        // fits Command's Func<ParameterTreePresenter, Task> shape.
        var connect = Command("Connect", p => { p.Connect(); return Task.CompletedTask; });
        var disconnect = Command("Disconnect", p => { p.Disconnect(); return Task.CompletedTask; });
        var readAll = Command("Read all", p => p.ReadAll());
        // SelectedParameters is evaluated at click time, so it reads the selection current when
        // the button is pressed.
        var readSelected = Command("Read selected", p => p.ReadSelected(SelectedParameters()));
        var write = Command("Write prepared values", p => p.WritePrepared());
        var reboot = Command("Reboot", p => p.Reboot());
        var cancel = Command("Cancel", p => { p.Cancel(); return Task.CompletedTask; });
        var save = Command("Save", p => p.Save());
        var revert = Command("Revert", p => p.Revert());
        // Kept as a field because Refresh switches its caption from IsPolling.
        _poll.Click += async (_, _) =>
        {
            if (_presenter is not null)
                await _presenter.TogglePolling();
        };

        _tree.SelectionChanged += (_, _) =>
        {
            // A refusal shown for the previous parameter no longer applies once the selection
            // moves.
            _error.Text = string.Empty;
            // The text box starts from the prepared text when it is non-empty, else from the
            // device text; for example, with no prepared value and a device text of "12", it shows
            // "12".
            _value.Text = Selected() is { } parameter
                ? ParameterValues.PreparedText(parameter) is { Length: > 0 } prepared ? prepared : ParameterValues.DeviceText(parameter)
                : string.Empty;
            ShowSelected();
        };
        _prepare.Click += async (_, _) => await PrepareText();
        // Enter in the text box prepares the value, just as the Prepare button does.
        _value.KeyDown += async (_, e) =>
        {
            if (e.Key == Avalonia.Input.Key.Enter)
                await PrepareText();
        };
        _option.SelectionChanged += async (_, _) =>
        {
            // Also reached when ShowSelected replaces ItemsSource or SelectedItem; the _showing
            // test keeps those changes from being prepared.
            if (!_showing && _presenter is not null && Selected() is EnumParameter parameter && _option.SelectedItem is EnumOptionItem item)
                await _presenter.Prepare(parameter, item.Option);
        };
        _flag.IsCheckedChanged += async (_, _) =>
        {
            if (!_showing && _presenter is not null && Selected() is BoolParameter parameter)
                await _presenter.Prepare(parameter, _flag.IsChecked == true);
        };
        _clear.Click += async (_, _) =>
        {
            if (_presenter is not null && Selected() is { } parameter)
                await _presenter.ClearPrepared(parameter);
        };

        var editor = new StackPanel { Spacing = 6, Margin = new Thickness(8, 0, 0, 0) };
        editor.Children.Add(_details);
        editor.Children.Add(_value);
        editor.Children.Add(_option);
        editor.Children.Add(_flag);
        editor.Children.Add(Row(_prepare, _clear));
        editor.Children.Add(_error);

        // The tree takes 3/5 of the width and the editor 2/5; at 1000 pixels that is 600 and 400.
        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("3*,2*") };
        var treeScroll = new ScrollViewer { Content = _tree };
        var editorScroll = new ScrollViewer { Content = editor };
        Grid.SetColumn(editorScroll, 1);
        body.Children.Add(treeScroll);
        body.Children.Add(editorScroll);

        var layout = new DockPanel { Margin = new Thickness(8) };
        var top = new StackPanel { Spacing = 4 };
        top.Children.Add(_device);
        top.Children.Add(_connection);
        top.Children.Add(Row(connect, disconnect, readAll, readSelected, write, reboot, _poll, cancel, save, revert));
        DockPanel.SetDock(top, Avalonia.Controls.Dock.Top);
        DockPanel.SetDock(_status, Avalonia.Controls.Dock.Bottom);
        layout.Children.Add(top);
        layout.Children.Add(_status);
        // The body is added last so the DockPanel gives it the space left between the docked top
        // and status.
        layout.Children.Add(body);
        Content = layout;

        // Starts the editor with "Choose a parameter." and hides the value editors before any
        // presenter is set.
        ShowSelected();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        // The old presenter's handlers are detached first, so a replaced presenter can no longer
        // refresh this view.
        if (_presenter is not null)
        {
            _presenter.Changed -= OnChanged;
            _presenter.TreeChanged -= OnTreeChanged;
        }

        _presenter = DataContext as ParameterTreePresenter;
        if (_presenter is null)
            return;

        _presenter.Changed += OnChanged;
        _presenter.TreeChanged += OnTreeChanged;
        // BuildTree runs before Refresh because Refresh rewrites headers through _parameterItems,
        // which BuildTree fills.
        BuildTree();
        Refresh();
    }

    private Button Command(string text, Func<ParameterTreePresenter, Task> run)
    {
        var button = new Button { Content = text };
        button.Click += async (_, _) =>
        {
            if (_presenter is not null)
                await run(_presenter);
        };
        return button;
    }

    /// <summary>
    /// The presenter may raise its events off the UI thread; Ui runs the action inline when already
    /// on it.
    /// </summary>
    private void OnChanged() => Ui(Refresh);

    private void OnTreeChanged() => Ui(() =>
    {
        BuildTree();
        Refresh();
    });

    private void BuildTree()
    {
        // The map and selection are cleared before ItemsSource is replaced, so old items are not
        // refreshed and Selected returns null until a new pick.
        _parameterItems.Clear();
        _tree.SelectedItem = null;
        var roots = new List<TreeViewItem>();
        // With no presenter or no device, the tree is left empty.
        foreach (var catalogue in _presenter?.Device?.Parameters.Catalogues ?? [])
            roots.Add(CatalogueItem(catalogue));
        _tree.ItemsSource = roots;
    }

    private TreeViewItem CatalogueItem(ParameterCatalogue catalogue)
    {
        var item = new TreeViewItem { Header = catalogue.Name, Tag = catalogue };
        var children = new List<TreeViewItem>();
        // Sub-catalogues come before the catalogue's own parameters, which are sorted by
        // OrderNumber; for example, numbers 3, 1, 2 are shown as 1, 2, 3. The recursion also
        // registers nested parameters in _parameterItems.
        children.AddRange(catalogue.Children.Select(CatalogueItem));
        foreach (var parameter in catalogue.Parameters.OrderBy(p => p.OrderNumber))
        {
            var parameterItem = new TreeViewItem { Header = ParameterHeader(parameter), Tag = parameter };
            _parameterItems[parameter] = parameterItem;
            children.Add(parameterItem);
        }

        item.ItemsSource = children;
        return item;
    }

    private void Refresh()
    {
        if (_presenter is null)
            return;

        _device.Text = _presenter.Device is { } device
            ? $"{_presenter.Title}: {device.Name} {device.FirmwareVersion}, factory No. {device.FactoryNumber}"
            : _presenter.Title?.ToString() ?? string.Empty;
        _connection.Text = $"{_presenter.Connection} — {_presenter.ConnectionState}";
        _poll.Content = _presenter.IsPolling ? "Stop polling" : "Start polling";
        _status.Text = _presenter.Status;
        // Every parameter header is rewritten on each change, since any device or prepared value
        // may have moved.
        foreach (var (parameter, item) in _parameterItems)
            item.Header = ParameterHeader(parameter);
        ShowSelected();
    }

    private void ShowSelected()
    {
        _showing = true;
        try
        {
            var parameter = Selected();
            // Computed once; it picks both the Kind text and which editors are shown below.
            var writable = parameter is not null && ParameterValues.IsWritable(parameter);
            _details.Text = parameter is null
                ? "Choose a parameter."
                : string.Join("\n", new[]
                {
                    parameter.Name,
                    $"Kind: {parameter.GetType().Name.Replace("Parameter", string.Empty)}, {(writable ? "read and write" : "read only")}",
                    $"Modbus: {parameter.ModbusInfo.Address}, {parameter.ModbusInfo.SizeBytes} bytes",
                    ParameterValues.RangeText(parameter) is { Length: > 0 } range ? $"Range: {range} {parameter.Suffix}" : null,
                    $"Default: {ParameterValues.DefaultText(parameter)}",
                    $"Device value: {ParameterValues.DeviceText(parameter)} {parameter.Suffix}",
                    $"Prepared value: {ParameterValues.PreparedText(parameter)}"
                }.Where(line => line is not null));

            // A writable parameter gets exactly one editor: the list for enums, the check box for
            // flags, and the text box with Prepare for every other kind. Clear is shown for all
            // writable parameters; read-only ones show no editor.
            _value.IsVisible = _prepare.IsVisible = writable && parameter is not EnumParameter and not BoolParameter;
            _option.IsVisible = writable && parameter is EnumParameter;
            _flag.IsVisible = writable && parameter is BoolParameter;
            _clear.IsVisible = writable;

            if (parameter is EnumParameter enumParameter)
            {
                var options = enumParameter.Options.Select(o => new EnumOptionItem(o)).ToList();
                _option.ItemsSource = options;
                // A prepared value wins over the device value; the option is matched by Value, and
                // no match leaves the list with nothing selected.
                var shown = enumParameter.PreparedValue ?? enumParameter.DeviceValue;
                _option.SelectedItem = options.FirstOrDefault(o => o.Option.Value == shown);
            }
            else if (parameter is BoolParameter boolParameter)
            {
                // With neither a prepared nor a device value, the box is unchecked.
                _flag.IsChecked = boolParameter.PreparedValue ?? boolParameter.DeviceValue ?? false;
            }
        }
        finally
        {
            // Cleared in finally, so an exception while showing cannot leave the list and check
            // box handlers muted.
            _showing = false;
        }
    }

    private async Task PrepareText()
    {
        if (_presenter is null || Selected() is not { } parameter)
            return;

        // Prepare returns the reason the text was refused, or null, which clears the error line.
        _error.Text = await _presenter.Prepare(parameter, _value.Text) ?? string.Empty;
    }

    /// <summary>
    /// Null when nothing is selected or the selection is a catalogue.
    /// </summary>
    private Parameter? Selected() => (_tree.SelectedItem as TreeViewItem)?.Tag as Parameter;

    /// <summary>
    /// The chosen parameter, or every parameter of the chosen catalogue (with its sub-catalogues).
    /// </summary>
    private IReadOnlyCollection<Parameter> SelectedParameters() => (_tree.SelectedItem as TreeViewItem)?.Tag switch
    {
        Parameter parameter => [parameter],
        ParameterCatalogue catalogue => [.. CollectParameters(catalogue)],
        _ => []
    };

    /// <summary>
    /// Depth first: a catalogue's own parameters come before its sub-catalogues', in stored order
    /// and not by OrderNumber.
    /// </summary>
    private static IEnumerable<Parameter> CollectParameters(ParameterCatalogue catalogue) =>
        catalogue.Parameters.Concat(catalogue.Children.SelectMany(CollectParameters));

    /// <summary>
    /// Formats the header text; for example, "Speed = 10 rpm → 12 rpm" when 12 is prepared, or
    /// "Speed = 10 rpm" when nothing is prepared. An empty suffix adds no trailing space.
    /// </summary>
    private static string ParameterHeader(Parameter parameter)
    {
        var device = ParameterValues.DeviceText(parameter);
        var prepared = ParameterValues.PreparedText(parameter);
        var suffix = string.IsNullOrEmpty(parameter.Suffix) ? string.Empty : " " + parameter.Suffix;
        return prepared.Length > 0
            ? $"{parameter.Name} = {device}{suffix} → {prepared}{suffix}"
            : $"{parameter.Name} = {device}{suffix}";
    }

    private static WrapPanel Row(params Control[] controls)
    {
        // A WrapPanel moves the command buttons onto further lines when the view is too narrow for
        // them.
        var row = new WrapPanel { ItemSpacing = 6, LineSpacing = 6, Margin = new Thickness(0, 4) };
        foreach (var control in controls)
            row.Children.Add(control);
        return row;
    }

    private static void Ui(Action action)
    {
        // Runs at once on the UI thread; from any other thread, Post queues the action to run
        // there later.
        if (Dispatcher.UIThread.CheckAccess())
            action();
        else
            Dispatcher.UIThread.Post(action);
    }

    private sealed record EnumOptionItem(EnumOption Option)
    {
        /// <summary>
        /// With no item template, the list shows this text, as "Label (Value)".
        /// </summary>
        public override string ToString() => $"{Option.Label} ({Option.Value})";
    }
}
