/*
 * D2 the task manager plug-in (020). The job through the plug-in's root as the program builds it
 * (TaskManager.CompositionRoot with the host's agents, an editor event handler that records and a
 * bus that answers ProjectTree's tree query with a project: a task manager, its task Task1 and the
 * programs Main and Second): the task tab links a program (ProgramsLinkedToTaskEvent), the task
 * manager tab shows the task with it, and saving writes <project folder>/<task id>.task. Then the
 * rules, through the services of the plug-in's kernel (InjectModule with the same host bindings)
 * and tabs that keep what they are shown: linking (a program the project lacks, a link twice,
 * moving a link), the parameters' ranges and renaming (not to a name the project has), rolling
 * back to the saved file (and a task never saved), a program leaving the project (its link
 * invalid, the task faulty, the build reporting it) and coming back, and a reset after which the
 * task is read from its file.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using AgentModel.Contract;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using Galtenix.Tests.Plugins;
using MessageBus;
using Ninject;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using TaskManager.Application;
using TaskManager.Application.Domain.Task;
using TaskManager.Infrastructure.Adapters;
using PluginRoot = TaskManager.CompositionRoot;

namespace Galtenix.Tests.Extensions;

/// <summary>
/// Every test gets a new instance (xUnit's rule), so each one has its own temporary folder, its own
/// manager and task ids, its own event queue and a kernel built from InjectModule with the host's
/// bindings. Dispose deletes the folder and then checks that no error reached the error recorder.
/// </summary>
public sealed class TaskManagerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("galtenix-tasks-").FullName;
    /// <summary>
    /// New ids for each test, so TaskFile names a file that no other test writes; both ids are also
    /// the UniqueId values that Tree puts in the project's nodes.
    /// </summary>
    private readonly Guid _manager = Guid.NewGuid(), _task = Guid.NewGuid();
    /// <summary>
    /// Built once per instance so their ids stay the same across Tree calls: when a test sets the
    /// tree again with Main, the program comes back as the same node.
    /// </summary>
    private readonly ProjectTreeNode _main = Program("Main"), _second = Program("Second");
    private readonly Headless.Recorder<Exception> _errors = new();
    /// <summary>
    /// Collects every editor event the plug-in raises. Tests assert on it with Single and Last, so
    /// what counts is its contents and order at the moment of the check; the rollback test clears
    /// it to count only the rollback's events.
    /// </summary>
    private readonly ConcurrentQueue<EditorModule.MessageSystem.Event> _events = new();
    private readonly Project _project;
    private readonly IKernel _kernel;

    public TaskManagerTests()
    {
        _project = new Project(Path.Combine(_folder, "Demo.galtenix"));
        // Sets the first tree (Task1 linking nothing, with Main and Second) before anything can
        // send a tree query to the bus.
        Tree([]);
        _kernel = new StandardKernel(new TaskManager.InjectModule());
        _kernel.Bind<IAgent<LogMessage>>().ToConstant(new Headless.Recorder<LogMessage>());
        _kernel.Bind<IAgent<Exception>>().ToConstant(_errors);
        // The same queue and bus object as the root-built test, so the tests that use the kernel
        // and the one that uses the root see events and tree answers the same way.
        _kernel.Bind<IEventHandler>().ToConstant(new EventHandler(_events));
        _kernel.Bind<IMessageBus>().ToConstant(_project);
    }

    /// <summary>
    /// With a task id g, the saved task is &lt;folder&gt;/g.task.
    /// </summary>
    private string TaskFile => Path.Combine(_folder, _task + ".task");

    [Fact]
    public Task TaskTab_LinksAProgram_TheManagerTabShowsIt_AndSavingWritesTheTaskFile() => Headless.Run(async () =>
    {
        // A root of its own with the same agents, handler and bus; the shared _kernel plays no
        // part in this test.
        var root = new PluginRoot(_errors, new Headless.Recorder<LogMessage>(), new EventHandler(_events), _project);
        // Keyed by DocumentUrn; ToDictionary throws if two factories share an urn.
        var factories = root.GetDocumentFactoryV2().ToDictionary(factory => factory.DocumentUrn);
        var tab = (TaskPresenter)await factories[Constants.TaskPluginUrn].CreateDocument(_task);
        // Waits for the tab's first state; on timeout the tab's Status is the failure message.
        await Headless.Until(() => tab.Editor.IsShown, () => tab.Editor.Status);
        Assert.Equal("Task1", tab.Title);
        Assert.Equal(["Main", "Second"], tab.Editor.AvailablePrograms);

        var manager = (TaskManagerPresenter)await factories[Constants.TaskManagerPluginUrn].CreateDocument(_manager);
        await Headless.Until(() => manager.Editor.Tasks.Count == 1, () => manager.Editor.Status);

        tab.Editor.SelectedProgram = "Second";
        await tab.Editor.LinkCommand.ExecuteAsync(null);
        // Assert.Single shows that linking is the first and only editor event so far; opening the
        // tabs raised none.
        var linked = Assert.IsType<ProgramsLinkedToTaskEvent>(Assert.Single(_events));
        // The first link of an empty task gets execution order 0.
        Assert.Equal((_task, "Second", 0), (linked.TaskComponentUId, linked.ProgramNames.Single(), linked.ProgramExecutionOrder.Single()));
        // The manager tab picks up the link with no further call from the test, showing the linked
        // programs as the string "Second".
        await Headless.Until(() => manager.Editor.Tasks[0] is { Name: "Task1", Programs: "Second" }, () => manager.Editor.Tasks[0].Programs);

        await tab.Save();
        // Saving is awaited until the tab is no longer modified; only then is the file checked.
        await Headless.Until(() => !tab.IsModified, () => tab.Editor.Status);
        Assert.Contains("\"Second\"", File.ReadAllText(TaskFile));
    });

    [Fact]
    public async Task Linking_RefusesAProgramTheProjectLacks_AndALinkTwice_AndMovesALinkWithItsEvent()
    {
        var editor = await Open();
        var link = _kernel.Get<ILinkProgramsToTaskService>();

        // Ghost is not a node of the tree, so the link is refused by name.
        Assert.Equal("The project has no program Ghost.", (await link.Handle(new LinkProgramsToTask(_task, ["Ghost"], [0]))).Error.Message);
        Assert.True((await link.Handle(new LinkProgramsToTask(_task, ["Main", "Second"], [0, 1]))).IsOk);
        // "main" is refused as a duplicate of Main, so the check ignores case, while the message
        // repeats the spelling that was asked for.
        Assert.Equal("The program main is already linked to the task Task1.", (await link.Handle(new LinkProgramsToTask(_task, ["main"], [2]))).Error.Message);
        // Moves Second from order 1 to order 0; the assertions below show Main moving behind it.
        Assert.True((await _kernel.Get<IChangeTaskParameterService>().Handle(new ChangeProgramLinkOrder(_task, "Second", 0))).IsOk);

        var moved = Assert.IsType<ProgramLinkOrderChangedEvent>(_events.Last());
        Assert.Equal((_task, "Second", 1, 0), (moved.TaskComponentUId, moved.ProgramName, moved.OldOrder, moved.NewOrder));
        await editor.Until(state => state.Task.ProgramLinks.SequenceEqual(["Second", "Main"]));
    }

    [Fact]
    public async Task Parameters_OutOfTheirRangeAreRefused_AndRenamingRefusesANameOfTheProject_OrRaisesTheNameEvent()
    {
        var editor = await Open();
        var change = _kernel.Get<IChangeTaskParameterService>();
        var rename = _kernel.Get<IRenameTaskService>();

        // Each value is just past its range: period 0 under 1, priority 32 over 31, and kind "1",
        // which is not one of the listed names.
        Assert.Equal("The period must be a whole number of milliseconds from 1 to 100000.", (await change.Handle(new ChangeTaskParameter(_task, TaskParameter.Period, "0"))).Error.Message);
        Assert.Equal("The priority must be a whole number from 0 to 31.", (await change.Handle(new ChangeTaskParameter(_task, TaskParameter.Priority, "32"))).Error.Message);
        Assert.Equal("The task type must be one of: Cyclic, Freewheeling.", (await change.Handle(new ChangeTaskParameter(_task, TaskParameter.Kind, "1"))).Error.Message);
        // 250 is inside 1 to 100000, so this change goes through; the final state shows Period
        // 250.
        Assert.True((await change.Handle(new ChangeTaskParameter(_task, TaskParameter.Period, "250"))).IsOk);
        // A name of whitespace only counts as empty.
        Assert.Equal("The name of a task cannot be empty.", (await rename.Handle(new RenameTask(_task, " "))).Error.Message);
        // "second" clashes with the program Second, so names are compared without case across the
        // project, not only among tasks.
        Assert.Equal("The name \"second\" is already in use.", (await rename.Handle(new RenameTask(_task, "second"))).Error.Message);
        Assert.True((await rename.Handle(new RenameTask(_task, "Fast"))).IsOk);

        // Single proves that neither the refused changes nor the period change raised an editor
        // event; only the rename did.
        var renamed = Assert.IsType<ComponentNameChangedEvent>(Assert.Single(_events));
        Assert.Equal(("Task1", _task, "Fast"), (renamed.OldName, renamed.Component.ComponentUId, renamed.Component.Name));
        await editor.Until(state => state is { Task: { Name: "Fast", Period: 250 } });
    }

    [Fact]
    public async Task Rollback_ReturnsToTheSavedFile_AndATaskNeverSavedHasNothingToGoBackTo()
    {
        var editor = await Open();
        var link = _kernel.Get<ILinkProgramsToTaskService>();
        var rollback = _kernel.Get<IRollbackTaskOrchestratorFactory>();

        // Asked before any save, so there is no file to go back to.
        Assert.Equal("The task was never saved: there is no saved state to go back to.", (await rollback.Create(new RollbackTask(_task)).Run()).Error.Message);
        await link.Handle(new LinkProgramsToTask(_task, ["Main"], [0]));
        Assert.True((await _kernel.Get<ISaveTaskService>().Handle(new SaveTask(_task))).IsOk);
        Assert.Contains("\"Main\"", File.ReadAllText(TaskFile));
        // Two changes after the save (a second link and a rename); the rollback has to undo both.
        await link.Handle(new LinkProgramsToTask(_task, ["Second"], [1]));
        await _kernel.Get<IRenameTaskService>().Handle(new RenameTask(_task, "Other"));
        // Cleared so the assertions below see only what the rollback raises.
        _events.Clear();

        Assert.True((await rollback.Create(new RollbackTask(_task)).Run()).IsOk);
        // Undoing the link raises an unlink event for Second only; Main was in the saved file and
        // stays.
        Assert.Equal("Second", Assert.Single(_events.OfType<ProgramUnlinkedFromTaskEvent>()).ProgramName);
        var renamed = Assert.Single(_events.OfType<ComponentNameChangedEvent>());
        Assert.Equal(("Other", "Task1"), (renamed.OldName, renamed.Component.Name));
        // The tab ends up unmodified, named Task1 and linking only Main, the same as the saved
        // file.
        await editor.Until(state => state is { IsModified: false, Task.Name: "Task1" } && state.Task.ProgramLinks.SequenceEqual(["Main"]));
    }

    [Fact]
    public async Task ProgramLeavingTheProject_MakesItsLinkInvalid_AndTheBuildReportsIt_UntilItComesBack()
    {
        // Task1 links Main while both programs exist, so the first open finds nothing wrong.
        Tree(["Main"]);
        var editor = await Open();
        var build = _kernel.Get<IBuildTaskService>();

        // The programs are now only Second, so Main has left; the next Open queries the tree again
        // and sees this.
        Tree(["Main"], _second);
        await Open();
        var invalid = Assert.Single(_events.OfType<ProgramLinkBecameInvalidEvent>());
        Assert.Equal((_task, "Main", 0), (invalid.TaskComponentUId, invalid.ProgramName, invalid.ProgramLinkOrder));
        Assert.Equal(_task, Assert.Single(_events.OfType<ComponentErrorDetectedEvent>()).ComponentUId);
        // The build of the manager gives one message, made of the task name, a colon, and the
        // problem.
        Assert.Equal("Task1: The task Task1 runs the program Main, which the project does not have.", Assert.Single((await build.Handle(new BuildTask(_manager))).Value));
        // The tab opened first still receives states, now with one problem.
        await editor.Until(state => state.Problems.Length == 1);

        // Main comes back as the same node (_main), which makes the link valid again and fixes the
        // error.
        Tree(["Main"]);
        await Open();
        Assert.Equal("Main", Assert.Single(_events.OfType<ProgramLinkBecomeValidEvent>()).ProgramName);
        Assert.Single(_events.OfType<ComponentErrorFixedEvent>());
        Assert.Empty((await build.Handle(new BuildTask(_manager))).Value);
    }

    [Fact]
    public async Task Reset_TellsTheTabsTheTaskLeft_AndReopeningReadsTheTaskFromItsFile()
    {
        var editor = await Open();
        // Period 250 is saved to the file before the reset, so it can only come back from that
        // file.
        await _kernel.Get<IChangeTaskParameterService>().Handle(new ChangeTaskParameter(_task, TaskParameter.Period, "250"));
        await _kernel.Get<ISaveTaskService>().Handle(new SaveTask(_task));

        await _kernel.Get<TaskManagerMessageAdapter>().Handle(new ResetCommand());
        // The reset reaches the open tab through ShowRemoved.
        await Headless.Until(() => editor.Removed, () => "the tab told of the reset");

        var reopened = await Open();
        // Unmodified with period 250 shows that reopening read the task from its saved file.
        await reopened.Until(state => state is { IsModified: false, Task.Period: 250 });
    }

    /// <summary>Opens the task in a new tab, as the task tab does; the project is taken over first.</summary>
    private async Task<Editor> Open()
    {
        var editor = new Editor();
        Assert.True((await _kernel.Get<IOpenTaskInEditorService>().Handle(new OpenTaskInEditor(_task, editor))).IsOk);
        // A probe that is always true waits only for the first Show, so the returned editor
        // already holds a state.
        await editor.Until(_ => true);
        return editor;
    }

    /// <summary>The project's tree: the task manager, Task1 linking the given programs, and the programs (Main and Second when none are given).</summary>
    private void Tree(ImmutableArray<string> links, params ProjectTreeNode[] programs) =>
        _project.Nodes =
        [
            new ProjectTreeNode { UniqueId = _manager, Name = "TaskManager", Kind = "TaskManager" },
            new ProjectTreeNode { UniqueId = _task, ParentUId = _manager, Name = "Task1", Kind = "Task", ProgramLinks = links },
            .. programs.Length > 0 ? programs : [_main, _second]
        ];

    /// <summary>
    /// Each program gets a new random id; Tree sets only its name and the kind Program.
    /// </summary>
    private static ProjectTreeNode Program(string name) => new() { UniqueId = Guid.NewGuid(), Name = name, Kind = "Program" };

    public void Dispose()
    {
        Directory.Delete(_folder, true);
        // Runs after the delete; if Directory.Delete throws, this check is not reached.
        Assert.Empty(_errors.Items);
    }

    /// <summary>A task tab that keeps the last state it is shown.</summary>
    private sealed class Editor : ITaskEditor
    {
        /// <summary>
        /// Written by the plug-in while a test polls it, hence volatile; only the last state shown
        /// is kept.
        /// </summary>
        private volatile TaskEditorState? _state;
        public volatile bool Removed;

        public void Show(TaskEditorState state) => _state = state;

        public void ShowRemoved() => Removed = true;

        /// <summary>
        /// Polls until a state has been shown and the probe accepts it; on timeout the message
        /// names the last state shown.
        /// </summary>
        public async Task Until(Func<TaskEditorState, bool> probe) =>
            await Headless.Until(() => _state is { } state && probe(state), () => "the tab to show " + _state);
    }

    /// <summary>ProjectTree's side of the bus: the open project with the current nodes.</summary>
    private sealed class Project(string projectFile) : IMessageBus
    {
        /// <summary>
        /// Tree replaces the whole array, and each query reads it when it comes, so later queries
        /// see the new project.
        /// </summary>
        public ImmutableArray<ProjectTreeNode> Nodes { get; set; } = [];

        /// <summary>
        /// Any message other than LoadProjectTreeQuery fails Assert.IsType and throws out of Send.
        /// </summary>
        public Task Send(Message message) =>
            Assert.IsType<LoadProjectTreeQuery>(message).Header.ResultChannel.Send(new ProjectTreeResponse { ProjectFileName = projectFile, Nodes = Nodes });
    }

    private sealed class EventHandler(ConcurrentQueue<EditorModule.MessageSystem.Event> events) : IEventHandler
    {
        /// <summary>
        /// Enqueues and completes at once, so the queue keeps the order in which the plug-in raised
        /// the events.
        /// </summary>
        public Task Handle(EditorModule.MessageSystem.Event @event) { events.Enqueue(@event); return Task.CompletedTask; }
    }
}
