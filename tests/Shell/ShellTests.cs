/*
 * A1, A5, A16 through the program's own composition. A1: App starts as the desktop lifetime starts
 * it and shows the main window with its menus and the dock (project tree, properties, output,
 * documents); the plug-ins, extension plug-ins and core services are loaded from <output>/Plugins,
 * ExtensionPlugins and CoreServices by MainInjectModule's own loader (the module looks beside the
 * process's executable, which for the tests is the dotnet host, so the test hands the loader the
 * folders). A5: closing the main window asks about the unsaved tab, saves it and the modified
 * project, stops the language server (the core service: with no server running it reports stopped
 * at once) and then closes; a cancel keeps the window open, and with nothing to save it closes at
 * once. A16: About lists the fort and castle stand-ins' versions and the manifest.json products.
 * ProjectTree's side of the bus is a stand-in that answers the save.
 */
using System.Collections.Immutable;
using System.Reflection;
using AgentModel.Contract;
using Application.BoundaryObjects;
using Application.Messages;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using CompositionRoot;
using DotnetApplicationSettings;
using Dock.Avalonia.Controls;
using Dock.Model.Controls;
using Dock.Model.Core;
using EditorModule.MessageSystem;
using Galtenix.Tests.Plugins;
using Galtenix.Tests.ProjectTree;
using JalmenexGaltenix.Infrastructure;
using JalmenexGaltenix.Infrastructure.Adapters.Presenters;
using JalmenexGaltenix.Infrastructure.Details;
using JalmenexGaltenix.Views;
using LanguageServerProxy.Messages;
using MessageBus;
using MicroKernel;
using OnlineMode.Messages;
using OnlineMode.Messages.Events;
using Ninject;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;

namespace Galtenix.Tests.Shell;

/// <summary>About reads manifest.json files beside the tests, which the update checks scan.</summary>
[Collection("update-cache")]
public sealed class ShellTests
{
    private static readonly string Output = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "out"));

    [Fact]
    public Task Start_OpensTheMainWindowWithMenusAndDock_AndLoadsThePlugInFolders() => Headless.Run(() =>
    {
        using var lifetime = new ClassicDesktopStyleApplicationLifetime { Args = [], ShutdownMode = ShutdownMode.OnExplicitShutdown };
        new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();

        var window = Assert.IsType<MainWindow>(lifetime.MainWindow);
        window.Show();
        Assert.Equal("Galtenix IDE", window.Title);
        Assert.Equal(["_File", "_Project", "_Device", "De_bug", "_Help"], window.GetLogicalDescendants().OfType<Menu>().Single().Items.Cast<MenuItem>().Select(item => item.Header));
        Assert.Equal(["Documents", "Output", "ProjectTree", "Properties"], Ids(window.GetLogicalDescendants().OfType<DockControl>().Single().Layout!).Order());

        var kernel = Compose();
        Assert.Equal(["StandardComponentEditor.CompositionRoot", "TaskManager.CompositionRoot"], kernel.GetAll<PluginCompositionRoot>().Select(root => root.GetType().FullName).Order());
        Assert.Equal(["ConfigurationEditor.Application.CompositionRoot", "LibraryManager.CompositionRoot"], kernel.GetAll<ExtensionPluginCompositionRoot>().Select(root => root.GetType().FullName).Order());
        Assert.StartsWith(Path.Combine(Output, "CoreServices"), kernel.Get<IAgent<ILanguageServerMessage>>().GetType().Assembly.Location);
        return Task.CompletedTask;
    });

    [Fact]
    public Task Close_AsksAboutUnsavedTabs_SavesThemAndTheProject_StopsTheLanguageServer_ThenCloses() => Headless.Run(async () =>
    {
        var (window, tab, projectTree, bus) = OpenMainWindow();

        window.Close();
        var dialog = await OpenWindows.Find<SaveUnsavedTabsWindow>();
        Assert.Equal(["Main"], dialog.GetLogicalDescendants().OfType<ListBox>().Single().Items);
        Click(dialog, "Save");

        await Headless.Until(() => !window.IsVisible, () => "the main window to close");
        Assert.Equal((1, false, 1, false), (tab.Saves, tab.IsModified, bus.Saves, projectTree.IsModified));
    });

    [Fact]
    public Task Close_CancelledKeepsTheWindowOpen_AndWithNothingToSaveClosesAtOnce() => Headless.Run(async () =>
    {
        var (window, tab, projectTree, bus) = OpenMainWindow();

        window.Close();
        Click(await OpenWindows.Find<SaveUnsavedTabsWindow>(), "Cancel");
        await Headless.Until(() => !OpenWindows.Of<SaveUnsavedTabsWindow>().Any(), () => "the question to close");
        await Task.Delay(200);
        Assert.Equal((true, 0, 0, true), (window.IsVisible, tab.Saves, bus.Saves, projectTree.IsModified));

        (tab.IsModified, projectTree.IsModified) = (false, false);
        window.Close();
        await Headless.Until(() => !window.IsVisible, () => "the main window to close");
        Assert.Equal((0, 0), (tab.Saves, bus.Saves));
        Assert.Empty(OpenWindows.Of<SaveUnsavedTabsWindow>());
    });

    [Fact]
    public Task Open_OfAProjectWithoutPous_ShowsItsWholeTree_AndInitialisesTheExtensions_AndAnAddedInterfaceIsSaved() => Headless.Run(async () =>
    {
        using var saved = new ProjectTreeHost();
        await saved.Create();
        var kernel = Compose();
        var (main, tree) = (kernel.Get<MainPresenter>(), kernel.Get<ProjectTreePresenter>());

        await main.OpenProject(saved.File);
        await Headless.Until(() => tree.Items.Count > 0, () => main.StatusText);
        Assert.Equal(["Cpu", "TaskManager"], tree.Items.SelectMany(item => item.SelfAndDescendants()).Select(item => item.Name));
        await Headless.Until(() => kernel.Get<OutputPresenter>().Text.Contains("initialized for the project"), () => "the library manager's init");

        // A7/A4: an RS-485 interface (no bus event of its own) named in the tree is written by the next save.
        var cpu = tree.Items.Single();
        tree.Add(cpu, tree.AddableComponentsOf(cpu).Single(component => component.TargetComponentId == "rs485"));
        await Headless.Until(() => tree.SelectedItem is { IsEditing: true }, () => "the name box");
        tree.SelectedItem!.EditName = "Rs9";
        tree.CommitEdit(tree.SelectedItem);
        await Headless.Until(() => cpu.Children.Any(item => item is { Name: "Rs9", IsPending: false }) && main.SaveProjectCommand.CanExecute(null), () => main.StatusText);
        await main.SaveProjectCommand.ExecuteAsync(null);
        await Headless.Until(() => saved.Saved().Names.Contains("Rs9"), () => saved.Saved().Names);
    });

    [Fact]
    public Task DebugMenu_FollowsOnlineModesEvents_AndTheDisableOfADisconnectShowsOnlineModeOff() => Headless.Run(async () =>
    {
        using var saved = new ProjectTreeHost();
        await saved.Create();
        await saved.Add(saved.TaskManager, "task", "Fast");
        await saved.Save();
        var kernel = Compose();
        var (main, tree, bus) = (kernel.Get<MainPresenter>(), kernel.Get<ProjectTreePresenter>(), kernel.Get<IMessageBus>());
        await main.OpenProject(saved.File);
        await Headless.Until(() => tree.Items.SelectMany(item => item.SelfAndDescendants()).Any(item => item.Name == "Fast"), () => main.StatusText);
        var fast = tree.Items.SelectMany(item => item.SelfAndDescendants()).Single(item => item.Name == "Fast");
        bool[] Debug() => [main.RemoveAllBreakpointsCommand.CanExecute(null), main.UnforceAllCommand.CanExecute(null), main.WritePreparedValuesCommand.CanExecute(null), fast.IsExecuting];

        foreach (var e in new MessageBus.Event[] { new OnlineModeEnabledEvent(), new BreakpointsPolledEvent(BreakpointsState.Initialized), new ForcedOnlineVariablesDiscoveredEvent(), new VariablePreparedValueDiscoveredEvent() })
            await bus.Send(e);
        await Headless.Until(() => Debug().All(on => on), () => string.Join(", ", Debug()));
        foreach (var e in new MessageBus.Event[] { new BreakpointsPolledEvent(BreakpointsState.NoBreakpoints), new AllVariablesUnforcedEvent(), new AllPreparedValuesWrittenEvent() })
            await bus.Send(e);
        await main.Send(new Application.Messages.MainPresenter.DisableOnlineMode());
        await Headless.Until(() => !Debug().Any(on => on) && main.StatusText == "Online mode off.", () => string.Join(", ", Debug()) + " " + main.StatusText);
    });

    [Fact]
    public async Task About_ListsTheBuildSystemAndCompilerVersions_AndTheInstalledProducts()
    {
        var plugin = Path.Combine(AppContext.BaseDirectory, "Plugins", "probe-" + Guid.NewGuid().ToString("N")[..8]);
        Directory.CreateDirectory(plugin);
        File.WriteAllText(Path.Combine(plugin, "manifest.json"), """{"productName":"Probe plug-in","productVersion":"2.1.0","files":[]}""");
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "manifest.json"), """{"productName":"Galtenix IDE","productVersion":"1.0.0","files":[]}""");
        try
        {
            var loaded = new TaskCompletionSource<ImmutableArray<ApplicationComponentData>>();
            await new StandardKernel(new MainInjectModule()).Get<IAgent<LoadApplicationInfo>>()
                .Send(new LoadApplicationInfo(rows => { loaded.SetResult(rows); return Task.CompletedTask; }));

            var rows = await loaded.Task.WaitAsync(Headless.Timeout);
            Assert.Equal(
                [("Build system and package manager", "1.0.0", "Build components"), ("Compiler", "1.0.0", "Build components"),
                 ("Galtenix IDE", "1.0.0", "Galtenix IDE"), ("Probe plug-in", "2.1.0", "Plugins")],
                rows.Select(row => (row.Name, row.Version, row.GroupName)));
        }
        finally
        {
            Directory.Delete(plugin, true);
            File.Delete(Path.Combine(AppContext.BaseDirectory, "manifest.json"));
        }
    }

    /// <summary>The program's kernel (MainInjectModule) with the folders of &lt;output&gt; loaded by the module's own loader.</summary>
    private static StandardKernel Compose()
    {
        var module = new MainInjectModule();
        var kernel = new StandardKernel(module);
        var loader = (AssemblyLoader)typeof(MainInjectModule).GetField("_loader", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(module)!;
        var log = kernel.Get<ISyncAgent<LogMessage>>();
        // As App means to: the settings start loading off the UI thread, which plug-ins may block
        // while they read a setting (App's Task.Run may be run inline by its waiting UI thread).
        var settings = new Thread(() => kernel.Get<ISettingsProvider>());
        settings.Start();
        settings.Join();
        loader.BindCoreServices(kernel, Path.Combine(Output, "CoreServices"), log);
        loader.BindPlugins<PluginCompositionRoot>(kernel, Path.Combine(Output, "Plugins"), log);
        loader.BindPlugins<ExtensionPluginCompositionRoot>(kernel, Path.Combine(Output, "ExtensionPlugins"), log);
        return kernel;
    }

    /// <summary>The main window as App shows it, with a modified tab in the dock and a modified project.</summary>
    private static (MainWindow, UnsavedTab, ProjectTreePresenter, ProjectTreeBus) OpenMainWindow()
    {
        OpenWindows.Track();
        var kernel = Compose();
        var bus = new ProjectTreeBus();
        kernel.Rebind<IMessageBus>().ToConstant(bus);
        var factory = kernel.Get<DockFactory>();
        var window = new MainWindow(kernel.Get<MainPresenter>(), factory);
        window.Show();

        var tab = new UnsavedTab { Id = "main", Title = "Main", ComponentUId = Guid.NewGuid(), IsModified = true };
        factory.AddDockable(kernel.Get<CustomDocumentDock>(), tab);
        var projectTree = kernel.Get<ProjectTreePresenter>();
        projectTree.IsModified = true;
        return (window, tab, projectTree, bus);
    }

    private static void Click(Window dialog, string text) =>
        dialog.GetLogicalDescendants().OfType<Button>().Single(button => Equals(button.Content, text)).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    private static IEnumerable<string> Ids(IDockable dockable) =>
        dockable is IDock { VisibleDockables: { } children } && dockable.Id != "Documents"
            ? children.SelectMany(Ids)
            : dockable is IDock or ITool ? [dockable.Id] : [];

    private sealed class UnsavedTab : TabDocument
    {
        public int Saves;

        public override Task Save()
        {
            Saves++;
            IsModified = false;
            return Task.CompletedTask;
        }
    }

    /// <summary>ProjectTree's side of the bus: saves the project when asked.</summary>
    private sealed class ProjectTreeBus : IMessageBus
    {
        public int Saves;

        public Task Send(Message message)
        {
            if (message is not SaveProjectCommand save)
                return Task.CompletedTask;

            Saves++;
            return save.Header.ResultChannel.Send(new SaveProjectResult(false));
        }
    }
}

/// <summary>The windows open in the session (from their opening to their closing), the dialogs among them.</summary>
internal static class OpenWindows
{
    private static readonly List<Window> Windows = [];

    static OpenWindows()
    {
        Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => { lock (Windows) Windows.Add(window); });
        Window.WindowClosedEvent.AddClassHandler<Window>((window, _) => { lock (Windows) Windows.Remove(window); });
    }

    /// <summary>Starts tracking (before the window to be found opens).</summary>
    public static void Track() { }

    public static List<T> Of<T>() where T : Window
    {
        lock (Windows)
            return [.. Windows.OfType<T>()];
    }

    public static async Task<T> Find<T>() where T : Window
    {
        await Headless.Until(() => Of<T>().Count > 0, () => "a " + typeof(T).Name);
        return Of<T>().Single();
    }
}
