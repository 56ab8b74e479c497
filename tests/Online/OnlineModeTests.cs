/*
 * B1-B11 online debugging as the program joins it (OnlineHost): OnlineMode, DeviceCommunication,
 * ProjectTree, the plug-ins bridge with the program editor, the language-server proxy with the castle
 * stand-in and the PLC stand-in. Each test drives the program's own senders: ProjectTree's and the
 * shell's commands, the program editor's tab (breakpoints, values) and OnlineMode's debug commands.
 * The project's program Main runs in task Fast (not the stand-in's old fixed "MainTask"); its
 * statement lines are 5, 6 and 7. Then the rules: a device with another revision rolls enabling
 * back, switching off when off succeeds, an unparsable value is refused, a removed breakpoint no
 * longer stops the program, and the mirror follows a reopened project (after 008's reset-all saga)
 * and a renamed task, and a failed value request still ends the polling round of several
 * variables. The program editor's own job: its text edited is diagnosed and saved.
 */
using System.Threading.Channels;
using EditorModule.Messages.OnlineMode;
using Galtenix.Tests.Plugins;
using LanguageServerProxy.Messages;
using RequestOnlineVariableValues = LanguageServerProxy.Messages.OnlineMode.Requests.RequestOnlineVariableValues;
using OnlineMode.Application;
using OnlineMode.Application.Domain.Session;
using JalmenexGaltenix.Infrastructure.ProgramEditor;
using JalmenexGaltenix.Messages.Commands;
using OnlineMode.Messages;
using OnlineMode.Messages.CommandResults;
using OnlineMode.Messages.Commands;
using OnlineMode.Messages.Events;
using RemoveAllBreakpointsResult = PluginsBridge.Messages.CommandResults.RemoveAllBreakpointsResult;
using ShowDebuggerLocationResult = OnlineMode.Messages.CommandResults.ShowDebuggerLocationResult;
using DevicePollingStartedEvent = DeviceCommunication.Messages.Events.DevicePollingStartedEvent;
using ProjectTreeCommands = ProjectTree.Messages.Commands;
using ProjectTreeResults = ProjectTree.Messages.CommandResults;

namespace Galtenix.Tests.Online;

/// <summary>
/// Each test runs its body on the headless UI thread with a new OnlineHost (through Online), starts
/// the host before opening tabs or enabling online mode, then drives the host and the opened tab's
/// ProgramEditorPresenter and waits through Until for what the host has heard or for the tab's
/// state to change. The helpers keep no state of their own. Watching brings a host online with the
/// Main tab showing its first polled values, Suspended waits for the count-th
/// DebuggerSuspendedEvent and the tab's debugger line, and Change selects a row, sets NewValue and
/// runs a command. The polling test instead builds PollOnlineVariableService directly, with an
/// agent that fails every value request and PolledVariables answering the variable load.
/// </summary>
public sealed class OnlineModeTests
{
    [Fact]
    public Task B1_Enable_OpensTheSessions_SetsTheBreakpointsWhereTheProgramCanStop_AndTellsTheEditor() => Online(async host =>
    {
        await host.Start();
        var tab = await host.Open(host.Main);
        tab.Editor.ToggleBreakpoint(5);
        tab.Editor.ToggleBreakpoint(2);

        Assert.False((await host.Enable()).IsFailure);

        await host.Next<OnlineModeEnabledEvent>();
        // Exactly one progress window is shown and closed for the whole enable, not one per step.
        Assert.Single(host.Heard.OfType<ShowOperationProgressWindowCommand>());
        Assert.Single(host.Heard.OfType<CloseOperationProgressWindowCommand>());
        // The event can come before the tab hears of it, so the tab's online state is waited for
        // rather than asserted.
        await Until(() => tab.Editor.IsOnline, "the tab online");
        Assert.Equal([new EditorBreakpoint(5, true), new EditorBreakpoint(2, false)], tab.Editor.Breakpoints.ToArray());
        await Suspended(host, tab, line: 5);
    });

    [Fact]
    public Task B1_Enable_IsRolledBack_WhenTheDeviceRunsAnotherRevision() => Online(async host =>
    {
        // The device reports a revision that differs from the project's, so Enable has to fail and
        // undo what it had done.
        await host.Start(deviceRevision: "0");
        var tab = await host.Open(host.Main);

        var result = await host.Enable();

        Assert.True(result.IsFailure);
        // A refused revision comes back as a warning, not as a hard error.
        Assert.True(result.ErrorData!.IsWarning);
        Assert.Contains("differs from the open project", result.ErrorData.Message);
        // A second DevicePollingStartedEvent shows the device was polled again after the rollback.
        await Until(() => host.Heard.OfType<DevicePollingStartedEvent>().Count() == 2, "the device polled again");
        // The progress window is still closed once on the failure path, and no enabled event or
        // online tab is left behind.
        Assert.Single(host.Heard.OfType<CloseOperationProgressWindowCommand>());
        Assert.Empty(host.Heard.OfType<OnlineModeEnabledEvent>());
        Assert.False(tab.Editor.IsOnline);
    });

    [Fact]
    public Task B2_Disable_ClosesTheSessions_AlsoAfterTheDevicesIdleTimeout_AndOnlineModeCanBeEnabledAgain() => Online(async host =>
    {
        await host.Start();
        var tab = await host.Open(host.Main);
        Assert.False((await host.Enable()).IsFailure);
        // This waits past the device's idle timeout, so Disable must also succeed when the device
        // has already dropped the sessions.
        await Task.Delay(TimeSpan.FromSeconds(OnlineHost.SessionTimeoutSeconds + 1));

        Assert.True(await host.Disable());

        // Going offline must also empty the tab's variable rows, not just clear IsOnline.
        await Until(() => !tab.Editor.IsOnline && tab.Editor.Variables.Count == 0, "the tab offline");
        await Until(() => host.Heard.OfType<DevicePollingStartedEvent>().Count() == 2, "the device polled again");
        // A second Disable while already offline still reports success, and Enable then works
        // again on the same host.
        Assert.True(await host.Disable());
        Assert.False((await host.Enable()).IsFailure);
    });

    [Fact]
    public Task B3_WatchVariables_ThePolledValuesOfTheOpenProgramReachItsTab() => Online(async host =>
    {
        var tab = await Watching(host);

        // Order() makes the check independent of the order in which the rows arrive.
        Assert.Equal(["counter", "flag"], tab.Editor.Variables.Select(row => row.Name).Order());
        Assert.Equal("INT", Row(tab, "counter").TypeName);
    });

    [Fact]
    public Task B4_ChangeValue_IsWrittenNow_AndAnUnparsableValueIsReported() => Online(async host =>
    {
        var tab = await Watching(host);

        // WriteValueCommand writes at once; the row shows 41 only once the polled value comes back
        // from the device.
        Change(tab, "counter", "41", tab.Editor.WriteValueCommand);
        await Value(tab, "counter", "41");
        await Until(() => Row(tab, "counter").State == "written", "the value written");

        // "forty" is not an INT, so OnlineMode refuses it with an event that names the row by its
        // Id.
        Change(tab, "counter", "forty", tab.Editor.WriteValueCommand);
        var refused = await host.Next<VariableValueParsingFailedEvent>();
        Assert.Equal(Row(tab, "counter").Id, refused.VariableUId);
        await Until(() => Row(tab, "counter").State == refused.ErrorMessage, "the refusal shown");
        // Nothing was written, so the row keeps the last good value 41 while its State shows the
        // refusal.
        Assert.Equal("41", Row(tab, "counter").Value);
    });

    [Fact]
    public Task B5_PreparedValues_AreCheckedThenWritten_ButNotADroppedOne() => Online(async host =>
    {
        var tab = await Watching(host);

        // Change leaves flag selected, so DropPreparedValueCommand below drops flag's prepared
        // value.
        Change(tab, "flag", "TRUE", tab.Editor.PrepareValueCommand);
        await Until(() => Row(tab, "flag").State == "prepared", "flag prepared");
        tab.Editor.DropPreparedValueCommand.Execute(null);
        // The one prepared value dropped: OnlineMode says that none is left once the session took the drop.
        await host.Next<AllPreparedValuesWrittenEvent>();
        Change(tab, "counter", "7", tab.Editor.PrepareValueCommand);
        await Until(() => Row(tab, "counter").State == "prepared", "counter prepared");
        // A prepared value is not written yet; counter still shows its polled 5 until
        // WriteAllPrepared runs.
        Assert.Equal("5", Row(tab, "counter").Value);

        Assert.False((await host.Ask<WriteAllPreparedValuesResult>(h => new WriteAllPreparedValuesCommand(h))).WasCancelled);
        await Value(tab, "counter", "7");
        // flag stays FALSE because its TRUE was dropped before the write, so only counter's 7 was
        // written.
        Assert.Equal("FALSE", Row(tab, "flag").Value);
    });

    [Fact]
    public Task B6_Force_MarksTheValuesForced_AndUnforceOneAndAllReleasesThem() => Online(async host =>
    {
        var tab = await Watching(host);

        Change(tab, "counter", "9", tab.Editor.ForceValueCommand);
        Change(tab, "flag", "TRUE", tab.Editor.ForceValueCommand);
        await Until(() => Row(tab, "counter") is { IsForced: true, Value: "9" } && Row(tab, "flag") is { IsForced: true, Value: "TRUE" }, "both forced");

        // UnforceValueCommand acts on the selected row, so counter is selected first; flag must
        // stay forced.
        tab.Editor.SelectedVariable = Row(tab, "counter");
        tab.Editor.UnforceValueCommand.Execute(null);
        await Until(() => Row(tab, "counter") is { IsForced: false, State: "" }, "counter released");
        Assert.True(Row(tab, "flag").IsForced);
        // UnforceAll is sent straight on the bus, not through the tab, and must release flag too.
        await host.Bus.Send(new UnforceAllVariablesCommand());
        await Until(() => !Row(tab, "flag").IsForced, "all released");
    });

    [Fact]
    public Task B7_Breakpoints_AddedOnline_StopTheProgram_RemovedOnesNoLonger_AndTheirStateIsPolled() => Online(async host =>
    {
        await host.Start();
        var tab = await host.Open(host.Main);
        Assert.False((await host.Enable()).IsFailure);

        // A breakpoint toggled while online is sent to the device and stops the running program at
        // once.
        tab.Editor.ToggleBreakpoint(5);
        await Suspended(host, tab, line: 5);
        // The first BreakpointsPolledEvent, after the first change, reports Initialized.
        Assert.Equal(BreakpointsState.Initialized, (await host.Next<BreakpointsPolledEvent>()).State);
        tab.Editor.ToggleBreakpoint(6);
        tab.Editor.ToggleBreakpoint(6);
        await Until(() => host.Heard.OfType<BreakpointsPolledEvent>().Count() == 3, "the state polled after each change");
        await Continue(host);
        await Suspended(host, tab, line: 5, count: 2);

        var removed = await host.Ask<RemoveAllBreakpointsResult>(h => new PluginsBridge.Messages.Commands.RemoveAllBreakpointsCommand(h));
        // Handle's failure branch throws, so a failed removal fails the test here.
        await removed.Handle(() => Task.CompletedTask, () => throw new InvalidOperationException("not removed"));
        await Until(() => host.Heard.OfType<BreakpointsPolledEvent>().LastOrDefault()?.State == BreakpointsState.NoBreakpoints, "no breakpoints polled");
        await Continue(host);
        // After continuing with no breakpoints, one second with no third suspension shows the
        // removed breakpoint no longer stops the program.
        await Task.Delay(1000);
        Assert.Equal(2, host.Heard.OfType<DebuggerSuspendedEvent>().Count());
        Assert.Empty(tab.Editor.Breakpoints);
    });

    [Fact]
    public Task B8_Suspended_OpensTheEditorOfTheStoppedProgram_AtTheLocation() => Online(async host =>
    {
        await host.Start();
        var closed = await host.Open(host.Main);
        closed.Editor.ToggleBreakpoint(6);
        // The tab is closed with its breakpoint kept, so the suspension itself has to open the
        // editor.
        host.Close(closed);

        Assert.False((await host.Enable()).IsFailure);

        var suspended = await host.Next<DebuggerSuspendedEvent>();
        // The suspension names the task Fast that runs Main.
        Assert.Equal(host.Fast, suspended.TaskComponentUId);
        // The tab that the suspension opened is found in host.Tabs under Main's id.
        var tab = await Until(() => host.Tabs.GetValueOrDefault(host.Main), "the tab opened");
        await Until(() => tab.Editor.DebuggerRange?.Start.Line == 6, "the location shown");
    });

    [Fact]
    public Task B9_StepAndContinue_MoveTheProgramToItsNextStop() => Online(async host =>
    {
        await host.Start();
        var tab = await host.Open(host.Main);
        tab.Editor.ToggleBreakpoint(5);
        Assert.False((await host.Enable()).IsFailure);
        await Suspended(host, tab, line: 5);

        Assert.False((await host.Ask<StepOverResult>(h => new StepOverCommand(h))).IsFailure);
        await Suspended(host, tab, line: 6, count: 2);
        Assert.False((await host.Ask<StepIntoResult>(h => new StepIntoCommand(h))).IsFailure);
        await Suspended(host, tab, line: 7, count: 3);
        await Continue(host);
        await Suspended(host, tab, line: 5, count: 4);
    });

    [Fact]
    public Task B10_ShowLocation_BringsTheDebuggersLocationIntoView() => Online(async host =>
    {
        await host.Start();
        var tab = await host.Open(host.Main);
        tab.Editor.ToggleBreakpoint(7);
        Assert.False((await host.Enable()).IsFailure);
        await Suspended(host, tab, line: 7);
        // The caret is moved away to the start so that ShowDebuggerLocation has to move it back.
        tab.Editor.CaretIndex = 0;

        Assert.False((await host.Ask<ShowDebuggerLocationResult>(h => new ShowDebuggerLocationCommand(h))).IsFailure);

        await Until(() => tab.Editor.CaretIndex == OnlineHost.Program.IndexOf("  counter := 0;", StringComparison.Ordinal), "the caret at the location");
    });

    [Fact]
    public Task B11_Mirror_FollowsTheReopenedProject_AndARenamedTask() => Online(async host =>
    {
        await host.Start();
        // ResetAll clears everything; Opened reopens the same project file, and the mirror has to
        // follow the reopened project.
        await host.ResetAll();
        Assert.Equal("opened", await Opened(host));
        var tab = await host.Open(host.Main);
        Assert.False((await host.Enable()).IsFailure);

        // The tree node supplies the plug-in URN that the rename command needs besides the
        // component id.
        var fast = (await host.Tree()).Nodes.Single(n => n.UniqueId == host.Fast);
        // The task is renamed and the project saved before the breakpoint is set, so the device
        // takes the renamed task.
        Assert.False((await host.Ask<ProjectTreeResults.RenameComponentResult>(h => new ProjectTreeCommands.RenameComponentCommand(
            host.Fast, fast.PluginUrn, "Slow", h.ResultChannel))).IsFailure);
        await host.Ask<ProjectTreeResults.SaveProjectResult>(h => new ProjectTreeCommands.SaveProjectCommand(h));
        tab.Editor.ToggleBreakpoint(5);

        // Renaming keeps the component id, so the suspension still reports the Fast id.
        Assert.Equal(host.Fast, (await host.Next<DebuggerSuspendedEvent>()).TaskComponentUId);
        await Until(() => tab.Editor.DebuggerRange?.Start.Line == 5, "the location shown");
    });

    [Fact]
    public Task ProgramEditor_EditedText_IsDiagnosed_AndSavedToItsFile() => Online(async host =>
    {
        await host.Start();
        var tab = await host.Open(host.Main);
        // Removing END_IF leaves the IF unclosed, which the language server reports as exactly one
        // problem.
        var edited = OnlineHost.Program.Replace("END_IF", "");

        tab.Editor.Text = edited;
        Assert.True(tab.IsModified);
        await Until(() => tab.Editor.Problems.Length == 1, "the unclosed IF diagnosed");
        await tab.Editor.SaveCommand.ExecuteAsync(null);

        // The save writes the edited text unchanged to Main's file and clears IsModified.
        Assert.Equal(edited, await File.ReadAllTextAsync(host.MainFile));
        Assert.False(tab.IsModified);
    });

    [Fact]
    public async Task Polling_OfSeveralVariables_EndsItsRound_WhenTheValueRequestFails()
    {
        var component = Guid.NewGuid();
        // The agent treats every message as a RequestOnlineVariableValues and answers it with
        // OnFailure, so each value request fails.
        var server = AgentModel.Agent.Start<ILanguageServerMessage>("castle", message => ((RequestOnlineVariableValues)message).OnFailure());
        // PolledVariables hands the service two variables of one component, so the round covers
        // several variables.
        var service = new PollOnlineVariableService(server, new PolledVariables([
            new Variable(Guid.NewGuid(), component, component, "counter", FunctionalProgramming.Prelude.None),
            new Variable(Guid.NewGuid(), component, component, "flag", FunctionalProgramming.Prelude.None)]));

        // There is one channel for the component; the test passes only if the round's task ends
        // within the timeout rather than hanging after the failure.
        await service.PollVariables(1, new() { [component] = Channel.CreateUnbounded<OnlineVariable>() }).WaitAsync(OnlineHost.Timeout);
    }

    /// <summary>
    /// Opens the project file and turns the result's three branches (success, failure, version
    /// mismatch) into a word that the caller can assert on.
    /// </summary>
    private static async Task<string> Opened(OnlineHost host)
    {
        var result = await host.Ask<ProjectTreeResults.OpenProjectFromFileResult>(h =>
            new ProjectTreeCommands.OpenProjectFromFileCommand(h, host.ProjectFile, new Version(1, 2, 3, 4)));
        var outcome = "";
        // Each handler sets outcome as a side effect, so the word reflects whichever branch Handle
        // ran.
        await result.Handle(() => Task.FromResult(outcome = "opened"), () => Task.FromResult(outcome = "failed"),
            () => Task.FromResult(outcome = "version mismatch"));
        return outcome;
    }

    /// <summary>Runs the body on the UI thread with a fresh host, which it disposes.</summary>
    private static Task Online(Func<OnlineHost, Task> body) => Headless.Run(async () =>
    {
        // await using disposes the host even when the body throws or an assertion fails.
        await using var host = new OnlineHost();
        await body(host);
    });

    /// <summary>Online mode on, then the program's tab opened: it watches the program's variables.</summary>
    private static async Task<ProgramEditorPresenter> Watching(OnlineHost host)
    {
        // Online mode is enabled before the tab opens, so the tab has to pick up the session on
        // opening; 5 and FALSE are the first polled values.
        await host.Start();
        Assert.False((await host.Enable()).IsFailure);
        var tab = await host.Open(host.Main);
        await Value(tab, "counter", "5");
        await Value(tab, "flag", "FALSE");
        return tab;
    }

    /// <summary>
    /// result.Result rethrows if the Ask faulted, and the assertion then fails the returned task.
    /// </summary>
    private static Task Continue(OnlineHost host) =>
        host.Ask<ContinueExecutingResult>(h => new ContinueExecutingCommand(h))
            .ContinueWith(result => Assert.False(result.Result.IsFailure));

    /// <summary>The count-th suspension has come, and the tab shows it on the line.</summary>
    private static async Task Suspended(OnlineHost host, ProgramEditorPresenter tab, uint line, int count = 1)
    {
        // The check is at least count, not exactly count, since a later suspension may already
        // have been heard.
        await Until(() => host.Heard.OfType<DebuggerSuspendedEvent>().Count() >= count, $"suspension {count}");
        await Until(() => tab.Editor.DebuggerRange?.Start.Line == line, $"the location on line {line}");
    }

    private static void Change(ProgramEditorPresenter tab, string name, string value, CommunityToolkit.Mvvm.Input.IRelayCommand command)
    {
        // The tab's value commands act on SelectedVariable and NewValue, so both are set before
        // the command runs.
        tab.Editor.SelectedVariable = Row(tab, name);
        tab.Editor.NewValue = value;
        command.Execute(null);
    }

    /// <summary>
    /// Single throws if the name has no row or more than one row, which fails the test.
    /// </summary>
    private static OnlineVariableRow Row(ProgramEditorPresenter tab, string name) =>
        tab.Editor.Variables.Single(row => row.Name == name);

    private static Task Value(ProgramEditorPresenter tab, string name, string value) =>
        Until(() => tab.Editor.Variables.Any(row => row.Name == name && row.Value == value), $"{name} = {value}");

    /// <summary>The session repository's answer to LoadPollingVariables: the variables polled.</summary>
    private sealed class PolledVariables(FunctionalProgramming.FList<Variable> variables) : AgentModel.IRepositoryAgent<Session>
    {
        /// <summary>
        /// Send ignores messages, and the typed Ask casts the variable list to whatever result is
        /// asked for, which is the answer to the service's load request.
        /// </summary>
        public string Name => "sessions";
        public Task Send(object message) => Task.CompletedTask;
        public Task<TResult> Ask<TResult>(object message) => Task.FromResult((TResult)(object)variables);
        /// <summary>
        /// The untyped Ask and Stop throw, so any use of them by the service fails the test.
        /// </summary>
        public Task<Session> Ask(object message) => throw new NotSupportedException();
        public AgentModel.Contract.StopWaiting Stop() => throw new NotSupportedException();
    }

    /// <summary>
    /// OnlineHost.Until waits for a non-null value, so a true probe is turned into "" and a false
    /// one into null.
    /// </summary>
    private static Task Until(Func<bool> probe, string what) => OnlineHost.Until(() => probe() ? "" : null, what);

    /// <summary>
    /// The probe's non-null value is returned once it appears, such as the tab found in host.Tabs.
    /// </summary>
    private static Task<T> Until<T>(Func<T?> probe, string what) where T : class => OnlineHost.Until(probe, what);
}
