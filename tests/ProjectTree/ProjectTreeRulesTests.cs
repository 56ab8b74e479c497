/*
 * The rules the ProjectTree jobs rest on, through the same host: connector capacities, names in use
 * and free names on add, the refusals of linking, a project of a newer IDE or whose target package
 * is missing, rollback of a task's links, what a removal takes along, the plug-in events that change
 * the project, online mode and device polling with the open project's identity, and what the jobs
 * do when there is no project or no build.
 */
using MessageBus;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.Responses;
using DeviceCommands = DeviceCommunication.Messages.Commands;
using OnlineCommands = OnlineMode.Messages.Commands;
using OnlineResults = OnlineMode.Messages.CommandResults;
using PluginEvents = PluginsBridge.Messages.Events;
using Resources = ProjectTree.Properties.Resources;

namespace Galtenix.Tests.ProjectTree;

/// <summary>
/// Each test gets its own instance and so its own ProjectTreeHost, which Dispose releases once the
/// test ends; tests therefore share no project, bus traffic or error list.
/// </summary>
public sealed class ProjectTreeRulesTests : IDisposable
{
    private readonly ProjectTreeHost _host = new();

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task Add_RefusesAFullSlot_AConnectorAtItsMaxCount_AndANameInUse_AndNamesUnnamedComponentsFreely()
    {
        // One modbusmaster under the first rs485 and a second rs485 on the root fill both
        // connectors, so both add checks below hit their counts: 1 master per RS485 and 2
        // interfaces per Cpu.
        await _host.Create();
        var rs485 = await _host.Add(_host.Root, "rs485");
        await _host.Add(rs485, "modbusmaster");
        await _host.Add(_host.Root, "rs485");

        // The refusal text is formatted from the display name of the kind being added, the name of
        // the node that owns the connector, and that connector's maximum count.
        Assert.Equal(string.Format(Resources.ComponentLimitReached, "Modbus RTU master", "RS485", 1), Refusal(await _host.CanAdd(rs485, "modbusmaster")));
        // Beyond the add check, the add itself fails too, so the count is enforced at both points.
        Assert.True(await _host.AddFails(rs485, "modbusmaster"));
        Assert.Equal(string.Format(Resources.ComponentLimitReached, "RS-485 interface", "Cpu", 2), Refusal(await _host.CanAdd(_host.Root, "rs485")));

        await _host.Add(_host.Root, "program");
        await _host.Add(_host.Root, "program");
        // Skip(2) passes over Cpu and TaskManager. The list is in tree order with each child right
        // after its parent, which is why ModbusMaster sits between the two interfaces. Unnamed
        // components take their base name, and a clash appends a number, which gives RS4851 and
        // Program1.
        Assert.Equal(["RS485", "ModbusMaster", "RS4851", "Program", "Program1"], (await _host.Tree()).Nodes.Skip(2).Select(n => n.Name));
        // The free name also becomes the program's source file name.
        Assert.True(File.Exists(_host.PathOf("Program1.st")));
        // Names clash regardless of case and kind: a function called "program1" is refused because
        // the program Program1 exists, and the error quotes the spelling that was asked for.
        Assert.True(await _host.AddFails(_host.Root, "function", "program1"));
        Assert.Contains(_host.Errors.Items, e => e.Message == string.Format(Resources.NameAlreadyInUse, "program1"));
    }

    [Fact]
    public async Task Link_RefusesALinkTwice_AnUnknownProgram_AndMoreProgramsThanTheTaskRuns()
    {
        await _host.Create();
        await _host.Add(_host.Root, "program", "Main");
        var fast = await _host.Add(_host.TaskManager, "task", "Fast");
        // The first link is expected to succeed; only the three attempts after it are meant to
        // fail.
        Assert.False(await _host.LinkFails(fast, "Main"));

        // Link names are also compared without regard to case, so "main" counts as the Main link
        // already present.
        Assert.True(await _host.LinkFails(fast, "main"));
        Assert.True(await _host.LinkFails(fast, "Nobody"));
        // Fast already has one link, so sixteen more exceed its limit of 16. The error list below
        // holds exactly three messages, so this call reports only the limit and not the unknown
        // names P0 to P15.
        Assert.True(await _host.LinkFails(fast, [.. Enumerable.Range(0, 16).Select(i => "P" + i)]));

        Assert.Equal(
            [string.Format(Resources.ProgramAlreadyLinked, "main", "Fast"), string.Format(Resources.ProgramNotFound, "Nobody"),
                string.Format(Resources.ProgramLinkLimitReached, "Fast", 16)],
            _host.Errors.Items.Select(e => e.Message));
        // None of the refused attempts left a partial link behind.
        Assert.Equal<string>(["Main"], (await _host.Node(fast)).ProgramLinks);
    }

    [Fact]
    public async Task Open_RefusesANewerIdesProject_AndOneWithoutItsTargetPackageOpens_ButTheAddCheckRefuses()
    {
        await _host.Create();
        await _host.Reset();
        // The saved file is edited so that it names a target package that does not exist, while
        // everything else stays intact.
        File.WriteAllText(_host.File, File.ReadAllText(_host.File).Replace("\"demo.zip\"", "\"missing.zip\""));

        // Opening with an IDE version older than the one that wrote the file is refused outright.
        Assert.Equal("version mismatch", await _host.Open(_host.File, new Version(1, 0)));
        // With the current version the project opens despite the missing package. It logs
        // TargetPackageNotFound, and any later add check answers TargetNotLoaded instead of a
        // component limit.
        Assert.Equal("opened", await _host.Open(_host.File, ProjectTreeHost.IdeVersion));
        Assert.Contains(_host.Errors.Items, e => e.Message == string.Format(Resources.TargetPackageNotFound, "missing.zip"));
        Assert.Equal(Resources.TargetNotLoaded, Refusal(await _host.CanAdd((await _host.Tree()).Nodes[0].UniqueId, "program")));
    }

    [Fact]
    public async Task Rollback_PutsBackATasksSavedLinks_AndLeavesAComponentTheFileLacks()
    {
        await _host.Create();
        await _host.Add(_host.Root, "program", "Main");
        var fast = await _host.Add(_host.TaskManager, "task", "Fast");
        // The save records Fast with no links, and that is the state a rollback restores.
        await _host.Save();
        Assert.False(await _host.LinkFails(fast, "Main"));
        // Slow is created after the save, so the project file has no entry for it.
        var slow = await _host.Add(_host.TaskManager, "task", "Slow");

        await Rollback(fast);
        await Rollback(slow);

        // Rolling back Fast drops the link made after the save and announces the drop as an unlink
        // of Main. Rolling back Slow leaves it in the tree unchanged.
        Assert.Empty((await _host.Node(fast)).ProgramLinks);
        Assert.Equal("Main", (await _host.Next<ProgramUnlinkedFromTaskEvent>()).LinkName);
        Assert.Equal("Slow", (await _host.Node(slow)).Name);
    }

    [Fact]
    public async Task Remove_TakesTheLinksOfARemovedProgram_AndTheChildrenOfARemovedInterface_ButRefusesAnotherKind()
    {
        var (main, fast) = await _host.ProgramLinkedToTask();
        var rs485 = await _host.Add(_host.Root, "rs485");
        var master = await _host.Add(rs485, "modbusmaster");
        var slave = await _host.Add(master, "modbusslave", "Slave1");
        // A program handed to the communication removal is refused. Heard is cleared afterwards so
        // only the events of the two successful removals below are counted.
        Assert.True((await RemoveCommunicationComponent(main)).IsFailed);
        _host.Heard.Clear();

        Assert.False((await _host.Ask<RemoveComponentResult>(h => new RemovePouComponentCommand(h, main, default, _host.Root))).IsFailed);
        Assert.False((await RemoveCommunicationComponent(rs485)).IsFailed);

        // Removing rs485 took its master and slave with it, and removing Main left the task Fast
        // without the link.
        Assert.Equal(["Cpu", "TaskManager", "Fast"], (await _host.Tree()).Nodes.Select(n => n.Name));
        Assert.Empty((await _host.Node(fast)).ProgramLinks);
        Assert.Equal("Main", Assert.Single(_host.Heard.OfType<ProgramUnlinkedFromTaskEvent>()).LinkName);
        // The events run from the removed program, then from the deepest child of the interface up
        // to the interface itself.
        Assert.Equal([main, slave, master, rs485], _host.Heard.OfType<ComponentRemovedEvent>().Select(e => e.RemovedComponentUId));
    }

    [Fact]
    public async Task PluginEvents_LinkTheProgramsNotLinkedYetInTheirOrder_Unlink_Rename_AndMoveALink()
    {
        await _host.Create();
        var main = await _host.Add(_host.Root, "program", "Main");
        await _host.Add(_host.Root, "program", "Idle");
        var fast = await _host.Add(_host.TaskManager, "task", "Fast");
        Assert.False(await _host.LinkFails(fast, "Main"));

        // Main is already linked, so only Idle is announced as newly linked. The order list places
        // Idle ahead of Main.
        await _host.Bus.Send(new PluginEvents.ProgramsLinkedToTaskEvent(fast, ["Main", "Idle"], default, [1, 0], _host.ProjectUId));
        Assert.Equal("Idle", (await _host.Next<ProgramLinkedToTaskEvent>(e => e.LinkName == "Idle")).LinkName);
        Assert.Equal<string>(["Idle", "Main"], (await _host.Node(fast)).ProgramLinks);

        await _host.Bus.Send(new PluginEvents.ProgramUnlinkedFromTaskEvent(fast, "Idle", 0, _host.ProjectUId));
        await _host.Next<ProgramUnlinkedFromTaskEvent>(e => e.LinkName == "Idle");
        // Renaming the program through the plug-in event also renames its link inside the task.
        await _host.Bus.Send(new PluginEvents.ComponentNameChangedEvent(default, "Main", new() { ComponentUId = main, Name = "Worker" }, _host.ProjectUId));
        await _host.Next<ComponentInstanceNameChangedEvent>(e => e.NewInstanceName == "Worker");
        Assert.Equal<string>(["Worker"], (await _host.Node(fast)).ProgramLinks);

        Assert.False(await _host.LinkFails(fast, "Idle"));
        // Moving a link is announced as a fresh ProgramLinkedToTaskEvent for Worker. The links
        // afterwards are Worker, Idle.
        await _host.Bus.Send(new PluginEvents.ProgramLinkOrderChangedEvent(fast, "Worker", 1, 0, _host.ProjectUId));
        await _host.Next<ProgramLinkedToTaskEvent>(e => e.LinkName == "Worker");
        Assert.Equal<string>(["Worker", "Idle"], (await _host.Node(fast)).ProgramLinks);
    }

    [Fact]
    public async Task OnlineModeAndPolling_CarryTheOpenProjectsIdentity()
    {
        await _host.Create();

        var enabled = await _host.Ask<OnlineResults.EnableOnlineModeResult>(h => new EnableOnlineModeCommand(h));
        Assert.False(enabled.IsFailure);
        var online = Assert.Single(_host.Heard.OfType<OnlineCommands.EnableOnlineModeCommand>());
        // The forwarded online-mode command carries the open project's UId and its revision "1".
        Assert.Equal((_host.ProjectUId, "1"), (online.ProjectUId, online.ProjectRevision));

        await _host.Bus.Send(new PluginEvents.ConnectionSettingsAppliedEvent("admin", "pw", "127.0.0.1", "8080", Guid.NewGuid(), _host.ProjectUId));
        var polling = await _host.Next<DeviceCommands.StartDevicePollingCommand>();
        // Address, port and login come from the event. The target id, version and modification are
        // not in the event and come from the open project's target.
        Assert.Equal(("127.0.0.1", "8080", "admin", "DEMO", "1.0", "Standard"),
            (polling.IpAddress, polling.Port, polling.Login, polling.TargetId, polling.TargetVersion, polling.Modification));
    }

    [Fact]
    public async Task WithoutAProject_SaveReplies_BuildAndOnlineModeSayWhy_AndAProjectThatDoesNotBuildIsNotWritten()
    {
        // With no project open, Save still completes, enabling online mode reports a failure, and
        // Build logs NoProjectOpened.
        await _host.Save();
        Assert.True((await _host.Ask<OnlineResults.EnableOnlineModeResult>(h => new EnableOnlineModeCommand(h))).IsFailure);
        await _host.Bus.Send(new BuildProjectCommand());
        await _host.LogLine(l => l == Resources.NoProjectOpened);

        await _host.Create();
        await _host.Add(_host.Root, "program", "Main");
        // The program's source is emptied, which makes the project fail its build. The write is
        // refused with WriteNotBuilt, and no device write command reaches the bus.
        File.WriteAllText(_host.PathOf("Main.st"), "");
        await _host.Bus.Send(new WriteProjectToDeviceCommand());
        await _host.LogLine(l => l == Resources.WriteNotBuilt);
        Assert.Empty(_host.Heard.OfType<DeviceCommands.WriteProjectToDeviceCommand>());
    }

    /// <summary>
    /// Any answer other than CanNotAddComponentResponse fails the assertion; for that response the
    /// reason text is returned.
    /// </summary>
    private static string Refusal(Message answer) => Assert.IsType<CanNotAddComponentResponse>(answer).Reason;

    private Task<RemoveComponentResult> RemoveCommunicationComponent(Guid component) =>
        _host.Ask<RemoveComponentResult>(h => new RemoveCommunicationComponentCommand(h, component, default, _host.Root));

    /// <summary>
    /// Unlike the removal commands, the rollback command receives only the handler's result
    /// channel.
    /// </summary>
    private Task Rollback(Guid component) =>
        _host.Ask<RollbackComponentChangesResult>(h => new RollbackComponentChangesCommand(h.ResultChannel, component, default));
}
