/*
 * A2-A8 from 008's side: each job runs through the orchestrator or service the program starts for
 * it, made with what MainInjectModule gives it (the reset-all saga of A2/A3 is 008's own), against
 * the real ProjectTree context (ProjectTreeHost, whose spies answer the other contexts). The shell's
 * seats that 008 talks to (document dock, unsaved-tabs manager, project tree and main presenters)
 * are one stand-in, Shell, that keeps what it is told and answers as the user would.
 */
using System.Collections.Concurrent;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Messages;
using Application;
using Application.AddNewComponentSaga;
using Application.Messages;
using Application.Messages.MainPresenter;
using Application.Messages.ProjectTree;
using DotnetApplicationSettings;
using FunctionalProgramming;
using MessageBus;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.Query;
using AppResources = Application.Properties.Resources;
using DeviceCommands = DeviceCommunication.Messages.Commands;
using ExtensionsCommands = ExtensionsBridge.Messages.Commands;
using OnlineCommands = OnlineMode.Messages.Commands;
using PluginCommands = PluginsBridge.Messages.Commands;
using Resources = ProjectTree.Properties.Resources;

namespace Galtenix.Tests.ProjectTree;

/// <summary>
/// Runs the application's jobs (create, open, save, reset-all, add, remove) through their
/// orchestrator factories or SaveProjectService against a fresh ProjectTreeHost. Each test then
/// checks three things: what the Shell queued, what the host's Spy endpoints queued, and the
/// project files on disk. The Shell is built on the host's bus, so queries it forwards reach the
/// real ProjectTree context. The create and open factories get ResetAll, so their reset step runs
/// through the same shell and bus. Start returns before a job ends, so every check first waits on a
/// message through Next or Until polling.
/// </summary>
public sealed class ApplicationJobsTests : IDisposable
{
    /// <summary>
    /// The return address every factory and service is given, apart from the "Tests" address the
    /// host's Ask replies through.
    /// </summary>
    private static readonly ReturnAddress Address = new("Application");
    private readonly ProjectTreeHost _host = new();
    private readonly Shell _shell;

    /// <summary>
    /// The Shell needs the host's bus because it forwards each CanAddComponentQuery it hears to the
    /// ProjectTree context instead of answering it.
    /// </summary>
    public ApplicationJobsTests() => _shell = new Shell(_host.Bus);

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// This is a property, so each use builds a new factory, and the Shell fills both shell seats
    /// the factory takes.
    /// </summary>
    private ResetAllOrchestratorFactory ResetAll => new(_host.Errors, _host.Log, _host.Bus, _shell, _shell, Address);

    [Fact]
    public async Task A2_Create_StopsPollingResets_AndProjectTreeWritesTheProjectWithTheTargetsDefaults()
    {
        // The Shell fills all three shell seats, and ResetAll supplies the reset step this create
        // job runs before writing the project.
        var factory = new CreateProjectOrchestratorFactory(_host.Errors, _host.Log, _host.Bus, _shell, _shell, _shell, Address, ResetAll);

        // Start does not wait for the job, so the ProjectCreationEnded wait below is what orders
        // the asserts after it.
        await factory.Create(new CreateProjectContext(_host.File, "DEMO", "demo.zip", "Standard", "Tester", _shell, new CompletionHeader())).Start();

        await _shell.Next<ProjectCreationEnded>();
        Assert.Single(_host.Heard.OfType<DeviceCommands.StopDevicePollingCommand>());
        Assert.Single(_shell.Heard.OfType<ResetTree>());
        Assert.Equal(_host.File, (await _host.Next<ProjectCreatedEvent>()).FileName);
        // Revision 1 from a first write, and the components "Cpu" and "TaskManager" that a new
        // project of this target gets.
        Assert.Equal((1, "Cpu TaskManager"), _host.Saved());
    }

    [Fact]
    public async Task A3_Open_RefusesAnotherExtension_ThenResetsAndProjectTreeAnnouncesTheComponentsAndLinks_ButKeepsAProjectThatCouldNotBeSaved()
    {
        // Setup writes a saved project with Main linked to Fast, so reopening it has components
        // and a link to announce.
        var (main, fast) = await _host.ProgramLinkedToTask();
        await _host.Save();
        var factory = new OpenProjectOrchestratorFactory(_host.Errors, _host.Log, _host.Bus, _shell, _shell, _shell, Address, ResetAll);

        // The Main.st path is refused on its extension before any reset, which is why no ResetTree
        // is heard.
        await factory.Create(new OpenProjectContext(_host.PathOf("Main.st"), _shell, new CompletionHeader())).Start();
        await _shell.Next<ProjectCreationCancelled>();
        await _host.LogLine(line => line.Contains(AppResources.WrongProjectFileExtension));
        Assert.Empty(_shell.Heard.OfType<ResetTree>());

        // Clearing the host's queue drops the events from setup, so the counts below cover this
        // open alone.
        _host.Heard.Clear();
        await factory.Create(new OpenProjectContext(_host.File, _shell, new CompletionHeader())).Start();
        await _shell.Next<ProjectCreationEnded>();
        Assert.Single(_shell.Heard.OfType<ResetTree>());
        // The components are announced in the order fast, then main.
        Assert.Equal([fast, main], _host.Heard.OfType<ComponentOpenedEvent>().Select(e => e.Component.UniqueId));
        var link = Assert.Single(_host.Heard.OfType<ProgramLinkedToTaskEvent>());
        Assert.Equal((fast, "Main", "Fast"), (link.TaskComponentUId, link.LinkName, link.TaskName));

        // With the tree marked modified the open saves first. A directory now sits where the
        // project file was, so that save fails, the job ends with ProjectCreationFailed, and the
        // ResetTree count stays at the one from the previous open.
        _shell.IsModified = true;
        File.Delete(_host.File);
        Directory.CreateDirectory(_host.File);
        await factory.Create(new OpenProjectContext(_host.PathOf("Other.galtenix"), _shell, new CompletionHeader())).Start();
        await _shell.Next<ProjectCreationFailed>();
        Assert.Single(_shell.Heard.OfType<ResetTree>());
    }

    [Fact]
    public async Task A4_Save_WritesTheChangeWithTheNextRevision_MarksTheTreeSaved_AndASecondSaveKeepsIt()
    {
        await _host.Create();
        await _host.Add(_host.Root, "program", "Main");
        // The Shell reports this flag as the tree's modified state.
        _shell.IsModified = true;
        var save = new SaveProjectService(_host.Errors, _shell, _shell, _host.Bus, Address, _shell);

        await save.Send(new SaveProject());
        await _shell.Next<MarkAsSaved>();
        // Create wrote revision 1, so this save gives 2, and Main is now among the names.
        Assert.Equal((2, "Cpu TaskManager Main"), _host.Saved());
        await save.Send(new SaveProject());
        // Skip(1) waits for the second MarkAsSaved, because Next would return the first one. A
        // revision still at 2 shows that the repeat save did not raise it.
        await ProjectTreeHost.Until(() => _shell.Heard.OfType<MarkAsSaved>().Skip(1).FirstOrDefault());
        Assert.Equal(2, _host.Saved().Revision);
    }

    [Fact]
    public async Task A6_ResetAll_ResetsPlugInsExtensionsProjectTreeAndOnlineMode_ThenTheViews()
    {
        await _host.Create();
        // Continuations run asynchronously, so the trigger's callback does not run the test's
        // awaiting code inline.
        var reset = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // The trigger's first delegate records true and its second records false, so the assert
        // below passes only if the first one ran. The trigger has no timeout, so the 60-second
        // WaitAsync is the only bound.
        await ResetAll.Create(new ResetAllContext(_shell, Trigger.Create(
            () => Task.FromResult(reset.TrySetResult(true)), () => Task.FromResult(reset.TrySetResult(false)), AgentModel.Timeout.AsInfinite()))).Start();

        Assert.True(await reset.Task.WaitAsync(TimeSpan.FromSeconds(60)));
        Assert.True((await _host.Tree()).IsEmpty);
        Assert.Single(_host.Heard.OfType<PluginCommands.ResetPluginsCommand>());
        Assert.Single(_host.Heard.OfType<ExtensionsCommands.ResetExtensionsCommand>());
        Assert.Single(_host.Heard.OfType<OnlineCommands.ResetCommand>());
        // The Shell's whole queue must hold exactly these four messages in this order.
        Assert.Equal([typeof(CloseAllDocuments), typeof(UpdateDeviceViewModel), typeof(ResetProject), typeof(ResetTree)], _shell.Heard.Select(m => m.GetType()));
    }

    [Fact]
    public async Task A7_Add_TakesTheTypedName_AndProjectTreeWritesTheSource_ButARefusedParentIsShownAsAMessage()
    {
        await _host.Create();
        var factory = new AddNewComponentOrchestratorFactory(_host.Errors, _host.Log, _host.Bus, Address);

        // The parent is the root, and the Shell answers ShowAddingComponent with the name "Main",
        // so the source is written to Main.st.
        await factory.Create(new AddNewComponentContext(_host.Root, "program", new CompletionHeader(), _shell, "Program", "Program")).Start();
        var added = await _host.Next<PouComponentAddedEvent>();
        // The id the Shell was shown while adding must be the id of the component ProjectTree
        // added.
        Assert.Equal(Assert.Single(_shell.Heard.OfType<ShowAddingComponent>()).NewComponentUId, added.Component.UniqueId);
        Assert.StartsWith("PROGRAM Main", File.ReadAllText(_host.PathOf("Main.st")));

        // A program under TaskManager is refused. The can-add query goes through the Shell to the
        // bus, and the refusal comes back as a ShowMessageView instead of a second
        // ShowAddingComponent.
        await factory.Create(new AddNewComponentContext(_host.TaskManager, "program", new CompletionHeader(), _shell, "Program", "Program")).Start();
        var refusal = (await _shell.Next<ShowMessageView>()).Message;
        Assert.Equal((string.Format(Resources.ComponentCannotBeAddedHere, "Program", "TaskManager"), AppResources.CannotAddComponentDueLimitHeader), (refusal.Content, refusal.Header));
        Assert.Single(_shell.Heard.OfType<ShowAddingComponent>());
    }

    [Fact]
    public async Task A8_Remove_AsksFirst_KeepsDontAskAgainInTheSettings_AndProjectTreeRemovesIt()
    {
        await _host.Create();
        var main = await _host.Add(_host.Root, "program", "Main");
        var other = await _host.Add(_host.Root, "program", "Other");
        const string key = "ProjectTree.AskBeforeRemoving.Program";
        var settings = _host.PathOf("settings.json");
        // The settings are backed by a JSON file in the test folder, so a second provider built on
        // that file can read back what the remove job stored.
        var factory = new RemoveComponentOrchestratorFactory(_host.Errors, _host.Log, new SettingsProviderBuilder(_ => { }).AddJsonFile(settings).Build(), _host.Bus, Address);
        // The answer means continue removing and do not ask again.
        _shell.Answer = new ConfirmationDialogResult(continueAction: true, notAskAnymore: true);

        async Task Remove(Guid component) =>
            await factory.Create(new RemoveComponentContext(key, "Remove?", new CompletionHeader()), _shell)
                .ConfigureForPou(_host.Root, component, (await _host.Node(component)).PluginUrn).Start();
        await Remove(main);
        await _host.Next<ComponentRemovedEvent>(e => e.RemovedComponentUId == main);
        // A provider built anew reads "False" under the key, which shows the don't-ask answer was
        // written to the file.
        Assert.Equal("False", await new SettingsProviderBuilder(_ => { }).AddJsonFile(settings).Build().Load(key));
        await Remove(other);
        await _host.Next<ComponentRemovedEvent>(e => e.RemovedComponentUId == other);

        // Only one confirmation is heard across two removals, so the second removal was not asked.
        Assert.Equal("Remove?", Assert.Single(_shell.Heard.OfType<ShowConfirmationView>()).Message);
        // Both programs are gone and only the two nodes of a new project remain.
        Assert.Equal(["Cpu", "TaskManager"], (await _host.Tree()).Nodes.Select(n => n.Name));
    }

    /// <summary>
    /// The shell's seats as one agent: keeps what it is told and answers as the program's presenters
    /// do with the user's part filled in: no unsaved tabs, the tree's modified flag, "Main" typed for
    /// a component being added, the answer to a confirmation; the tree's can-add query goes to the bus.
    /// </summary>
    private sealed class Shell(IMessageBus bus) : IReplyAgent
    {
        /// <summary>
        /// Holds every message sent to the Shell in the order it arrived.
        /// </summary>
        public readonly ConcurrentQueue<object> Heard = new();
        /// <summary>
        /// This flag is handed to SaveProjectIfModified.SaveAction as the tree's modified state.
        /// </summary>
        public bool IsModified;
        /// <summary>
        /// By default the answer is to continue and to keep asking.
        /// </summary>
        public ConfirmationDialogResult Answer = new(true, false);

        public string Name => "shell";

        /// <summary>
        /// Each message is queued before it is answered, so a test can still find it if the answer
        /// throws. Any message not named in the switch is only recorded.
        /// </summary>
        public Task Send(object message)
        {
            Heard.Enqueue(message);
            return message switch
            {
                SaveProjectIfModified m => m.SaveAction(IsModified),
                ResetTree m => m.OnReset(),
                ResetProject m => m.OnReset(),
                CanAddComponentQuery q => bus.Send(q),
                ShowAddingComponent m => m.Sender.Send(new ContinueAdding(m.NewComponentUId, "Main", Guid.Empty)),
                ShowConfirmationView m => m.OnClosed(Answer),
                _ => Task.CompletedTask
            };
        }

        /// <summary>
        /// Every Ask, whatever it asks, is answered with an empty FList&lt;TabData&gt;, meaning no
        /// unsaved tabs.
        /// </summary>
        public Task<TResult> Ask<TResult>(object message) => Task.FromResult((TResult)(object)FList<TabData>.Empty);

        public StopWaiting Stop() => new(Task.CompletedTask);

        /// <summary>
        /// This returns the first message of type T ever heard, not the next new one. A test that
        /// needs a later one, as A4 does, must skip past the earlier ones.
        /// </summary>
        public Task<T> Next<T>() where T : class => ProjectTreeHost.Until(() => Heard.OfType<T>().FirstOrDefault());
    }
}
