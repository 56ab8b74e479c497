/*
 * D4 the library manager extension plug-in (011, 022) against the fort stand-in and the local
 * registry beside the tests (<test folder>/Compiler/bin/fort.exe and Compiler/registry), for a
 * project in a temporary folder (an empty Demo.galtenix). The job through the plug-in's root as
 * the program builds it (LibraryManager.CompositionRoot with the host's agents and a bus that
 * answers ProjectTree's tree query and keeps what is published): InitCommand makes the project the
 * session's and publishes AttachedLibrariesLoadingCompletedEvent; the tab lists my libraries and
 * the store, shows a library's README, and attaching it writes fort.json. Then the rules, through
 * the plug-in's kernel (InjectModule with the same host bindings) or its tab: an attached library
 * the registry lacks is still listed, detaching a standard library fails and is published; after
 * ResetCommand no project is open, so loading fails (published) and the tab shows the error with
 * the store listed; each attach is notified over the main window (the first one too), the detach confirmation
 * is asked there and "don't ask again" skips it the next time.
 */
using System.Collections.Concurrent;
using AgentModel.Contract;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using Avalonia.Themes.Fluent;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Galtenix.Tests.Plugins;
using Galtenix.Tests.Shell;
using LibraryManager.Application.Services;
using LibraryManager.Infrastructure.UI.Presenters;
using LibraryManager.Infrastructure.UI.ViewModels;
using LibraryManager.Infrastructure.UI.Views;
using LibraryManager.Infrastructure.UI.Views.Dialogs;
using LibraryManager.Messages.CommandResults;
using LibraryManager.Messages.Commands;
using LibraryManager.Messages.Events;
using MessageBus;
using MessageBus.MessageHeaders;
using Ninject;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using PluginRoot = LibraryManager.CompositionRoot;

namespace Galtenix.Tests.Extensions;

public sealed class LibraryManagerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("galtenix-libraries-").FullName;
    private readonly Headless.Recorder<Exception> _errors = new();
    private readonly Bus _bus;
    private readonly PluginRoot _root;

    public LibraryManagerTests()
    {
        File.WriteAllText(Path.Combine(_folder, "Demo.galtenix"), string.Empty);
        _bus = new Bus(Path.Combine(_folder, "Demo.galtenix"));
        _root = new PluginRoot(_errors, new Headless.Recorder<LogMessage>(), _bus);
    }

    private string FortState => File.ReadAllText(Path.Combine(_folder, "fort.json"));

    [Fact]
    public Task Init_LoadsTheProjectsLibraries_TheTabShowsThemAndTheStore_AndAttachingWritesFortJson() => Headless.Run(async () =>
    {
        await Ask<InitResult>(header => _root.Handle(new InitCommand(header)));
        Assert.IsType<AttachedLibrariesLoadingCompletedEvent>(Assert.Single(_bus.Published));

        var tab = await OpenTab();
        Assert.Equal(["Standard"], Names(tab.ConnectedPackages));
        Assert.Equal(["ModbusMaster", "PidControl", "Standard", "StringUtils"], Names(tab.AllPackages));
        var pid = tab.AllPackages.Single(package => package.Name == "PidControl");
        pid.SelectCommand.Execute(null);
        Assert.True(Assert.IsType<PackageDetailViewModel>(tab.CurrentContent).HasReadme);

        await pid.InstallCommand.ExecuteAsync(null);
        Assert.Contains("\"PidControl\"", FortState);
        Assert.Equal(["PidControl", "Standard"], Names(tab.ConnectedPackages));
        Assert.IsType<LibraryAttachmentCompletedEvent>(_bus.Published.Last());
    });

    [Fact]
    public async Task State_ListsAnAttachedLibraryTheRegistryLacks_AndDetachingAStandardLibraryFailsAndIsPublished()
    {
        var service = Kernel().Get<ILibraryManagerService>();
        File.WriteAllText(Path.Combine(_folder, "fort.json"), """{"libraries":[{"name":"Legacy","version":"0.9.0"}]}""");

        var state = await service.LoadLibraryStateAsync();
        Assert.Equal([("Legacy", "0.9.0"), ("Standard", "1.0.0")], state.Data.ConnectedLibraries.Select(library => (library.Name, library.Version)));
        var detached = await service.DetachLibraryAsync("Standard");
        Assert.Equal("fort detach Standard: error: 'Standard' is a standard library and cannot be detached", detached.ErrorMessage);
        Assert.IsType<LibraryDetachmentFailedEvent>(_bus.Published.Last());
    }

    [Fact]
    public Task Reset_LeavesNoProject_SoLoadingFailsAndIsPublished_AndTheTabShowsTheErrorWithTheStore() => Headless.Run(async () =>
    {
        await Ask<InitResult>(header => _root.Handle(new InitCommand(header)));
        await Ask<ResetResult>(header => _root.Handle(new ResetCommand(header)));

        var tab = await OpenTab();
        Assert.True(tab.ShowError);
        Assert.Equal(4, tab.AllPackages.Count);
        Assert.IsType<AttachedLibrariesLoadingFailedEvent>(_bus.Published.Last());
    });

    [Fact]
    public Task Detaching_AsksOverTheMainWindow_AndDontAskAgainSkipsTheQuestionNextTime() => Headless.Run(async () =>
    {
        OpenWindows.Track();
        var owner = new Window { Styles = { new FluentTheme() } };
        owner.Show();
        var lifetime = (IClassicDesktopStyleApplicationLifetime)Avalonia.Application.Current!.ApplicationLifetime!;
        lifetime.MainWindow = owner;
        try
        {
            await Ask<InitResult>(header => _root.Handle(new InitCommand(header)));
            var tab = await OpenTab();
            foreach (var name in new[] { "PidControl", "StringUtils" })
                await tab.AllPackages.Single(package => package.Name == name).InstallCommand.ExecuteAsync(null);
            await Headless.Until(() => owner.GetVisualDescendants().OfType<NotificationCard>().Count() == 2, () => "a notification of each attach");

            var removing = tab.ConnectedPackages.Single(package => package.Name == "PidControl").RemoveCommand.ExecuteAsync(null);
            var dialog = await OpenWindows.Find<RemoveLibraryDialog>();
            dialog.GetLogicalDescendants().OfType<CheckBox>().Single().IsChecked = true;
            dialog.GetLogicalDescendants().OfType<Button>().Single(button => button.Classes.Contains("dialog-primary")).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            await removing;
            Assert.DoesNotContain("PidControl", FortState);

            await tab.ConnectedPackages.Single(package => package.Name == "StringUtils").RemoveCommand.ExecuteAsync(null);
            Assert.DoesNotContain("StringUtils", FortState);
            Assert.Empty(OpenWindows.Of<RemoveLibraryDialog>());
        }
        finally
        {
            lifetime.MainWindow = null;
            owner.Close();
        }
    });

    /// <summary>The library-manager tab as the host's dock opens it, once its first load is over.</summary>
    [Fact]
    public Task PackageList_StillFitsItsCardsToTheWidth_AfterTheTabWasLeftAndShownAgain() => Headless.Run(() =>
    {
        var list = new PackageListView();
        var window = new Window { Width = 2200, Height = 600, Content = list };
        window.Show();
        Assert.Equal(6, list.ColumnCount);
        window.Content = null;
        window.Content = list;
        window.Width = 600;
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        Assert.Equal(2, list.ColumnCount);
        window.Close();
        return Task.CompletedTask;
    });

    private async Task<LibraryManagerViewModel> OpenTab()
    {
        var tab = (LibraryManagerPresenter)await _root.GetDocumentFactory().Single().CreateDocument(Guid.Empty);
        var model = (LibraryManagerViewModel)tab.Context!;
        await Headless.Until(() => !model.IsLoading, () => "the libraries to load");
        return model;
    }

    /// <summary>The plug-in's kernel as its root builds it, with the same host agents and bus.</summary>
    private IKernel Kernel()
    {
        var kernel = new StandardKernel(new LibraryManager.InjectModule());
        kernel.Bind<IAgent<Exception>>().ToConstant(_errors);
        kernel.Bind<IAgent<LogMessage>>().ToConstant(new Headless.Recorder<LogMessage>());
        kernel.Bind<IMessageBus>().ToConstant(_bus);
        kernel.Get<ISessionContext>().SetProject(_folder);
        return kernel;
    }

    private static async Task Ask<TResult>(Func<ReturnAddressHeader<TResult>, Task> send)
    {
        var answered = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        var address = new ReturnAddress("tests");
        await send(address.CreateHeader(address.CreateSingleMessageChannel<TResult>(result => { answered.SetResult(result); return Task.CompletedTask; })));
        await answered.Task.WaitAsync(Headless.Timeout);
    }

    private static string[] Names(IEnumerable<PackageViewModel> packages) => [.. packages.Select(package => package.Name)];

    public void Dispose()
    {
        Directory.Delete(_folder, true);
        Assert.Empty(_errors.Items);
    }

    /// <summary>ProjectTree's side of the bus (the open project) and what the plug-in publishes.</summary>
    private sealed class Bus(string projectFile) : IMessageBus
    {
        private readonly ConcurrentQueue<Message> _published = new();

        public IReadOnlyList<Message> Published => [.. _published];

        public Task Send(Message message)
        {
            if (message is LoadProjectTreeQuery query)
                return query.Header.ResultChannel.Send(new ProjectTreeResponse { ProjectFileName = projectFile });

            _published.Enqueue(message);
            return Task.CompletedTask;
        }
    }
}
