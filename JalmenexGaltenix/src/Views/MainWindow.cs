/*
 * The main window: the menus of the main presenter's commands (File, Project, Device, Debug,
 * Help), the dock built by the dock factory (project tree, editor tabs, output, properties) and a
 * status bar (job status, device status). Its title follows the presenter. Closing it first runs
 * the close job (unsaved tabs, project, language server); the window closes when that job says it
 * is ready, and stays open when the user cancels.
 */
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Threading;
using Dock.Avalonia.Controls;
using Dock.Model.Core;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;

namespace JalmenexGaltenix.Views;

/// <summary>
/// The window stays open after Closing until the presenter's close job calls back; the flag below
/// lets that second Close through.
/// </summary>
public sealed class MainWindow : Window
{
    private readonly MainPresenter _presenter;
    /// <summary>
    /// Set only inside the callback passed to the presenter's Close; until then, every close
    /// attempt is cancelled and restarts the close job.
    /// </summary>
    private bool _readyToClose;

    public MainWindow(MainPresenter presenter, IFactory dockFactory)
    {
        _presenter = presenter;
        // With DataContext set to the presenter, the bindings below resolve by property name
        // against it.
        DataContext = presenter;
        Width = 1280;
        Height = 800;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // The `!` indexer turns the Binding into a binding on Title, so the title follows
        // MainPresenter.Title through DataContext.
        this[!TitleProperty] = new Binding(nameof(MainPresenter.Title));

        // Each Item call also registers a window-level KeyBinding, so a shortcut such as F7 runs
        // its command even while the menus are closed.
        var menu = new Menu
        {
            ItemsSource = new[]
            {
                Menu("_File",
                    Item("_New project…", presenter.NewProjectCommand, "Ctrl+N"),
                    Item("_Open project…", presenter.OpenProjectFileCommand, "Ctrl+O"),
                    Item("_Save project", presenter.SaveProjectCommand, "Ctrl+S"),
                    new Separator(),
                    Item("E_xit", presenter.ExitCommand)),
                Menu("_Project",
                    Item("_Build", presenter.BuildProjectCommand, "F7"),
                    Item("_Write to device", presenter.WriteProjectToDeviceCommand),
                    new Separator(),
                    Item("_Libraries…", presenter.OpenLibraryManagerCommand)),
                Menu("_Device",
                    Item("_Connect…", presenter.ConnectDeviceCommand),
                    Item("_Disconnect", presenter.DisconnectDeviceCommand),
                    new Separator(),
                    Item("Online mode _on", presenter.EnableOnlineModeCommand),
                    Item("Online mode o_ff", presenter.DisableOnlineModeCommand)),
                Menu("De_bug",
                    Item("Step _into", presenter.StepIntoCommand, "F11"),
                    Item("Step _over", presenter.StepOverCommand, "F10"),
                    Item("Step ou_t", presenter.StepOutCommand, "Shift+F11"),
                    Item("_Continue", presenter.ContinueCommand, "F5"),
                    Item("_Show location", presenter.ShowDebuggerLocationCommand),
                    new Separator(),
                    Item("_Remove all breakpoints", presenter.RemoveAllBreakpointsCommand),
                    Item("_Write prepared values", presenter.WritePreparedValuesCommand),
                    Item("_Unforce all", presenter.UnforceAllCommand)),
                Menu("_Help",
                    Item("_About", presenter.AboutCommand),
                    Item("Check for _updates", presenter.CheckForUpdatesCommand))
            }
        };

        var status = new TextBlock { [!TextBlock.TextProperty] = new Binding(nameof(MainPresenter.StatusText)) };
        var device = new TextBlock { [!TextBlock.TextProperty] = new Binding(nameof(MainPresenter.DeviceStatus)) };
        var statusBar = new DockPanel { Margin = new Thickness(6, 2) };
        // The device text is added first and docked right; the status text, added last, fills the
        // remaining width because a DockPanel's last child fills by default.
        DockPanel.SetDock(device, Avalonia.Controls.Dock.Right);
        statusBar.Children.Add(device);
        statusBar.Children.Add(status);

        var dock = new DockControl
        {
            Factory = dockFactory,
            Layout = dockFactory.CreateLayout(),
            InitializeFactory = true,
            InitializeLayout = true
        };

        // The menu and status bar are added before the dock control so that the dock, as the last
        // child, fills the space between them.
        var panel = new DockPanel();
        DockPanel.SetDock(menu, Avalonia.Controls.Dock.Top);
        DockPanel.SetDock(statusBar, Avalonia.Controls.Dock.Bottom);
        panel.Children.Add(menu);
        panel.Children.Add(statusBar);
        panel.Children.Add(dock);
        Content = panel;

        Closing += OnClosing;
    }

    /// <summary>
    /// The first close request starts the close job and the second one, made by its callback,
    /// passes.
    /// </summary>
    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        if (_readyToClose)
            return;

        // The close is cancelled up front so the window stays open while the job handles unsaved
        // tabs and the project; if the user cancels there, the callback never runs and nothing
        // more happens.
        e.Cancel = true;
        // The callback goes back to the UI thread, sets the flag, then calls Close again; that
        // Closing event returns at the top, so the close is no longer cancelled.
        _ = _presenter.Close(() => Dispatcher.UIThread.InvokeAsync(() =>
        {
            _readyToClose = true;
            Close();
        }).GetTask());
    }

    /// <summary>
    /// The items become the submenu, so Separator entries can sit between MenuItems.
    /// </summary>
    private static MenuItem Menu(string header, params Control[] items) => new() { Header = header, ItemsSource = items };

    /// <summary>
    /// With a gesture such as "Shift+F11", the parsed KeyGesture is both shown beside the item and
    /// bound to the same command on the window; with null, the item has no shortcut.
    /// </summary>
    private MenuItem Item(string header, ICommand command, string? gesture = null)
    {
        var item = new MenuItem { Header = header, Command = command };
        if (gesture is not null)
        {
            var keyGesture = KeyGesture.Parse(gesture);
            item.InputGesture = keyGesture;
            KeyBindings.Add(new KeyBinding { Gesture = keyGesture, Command = command });
        }
        return item;
    }
}
