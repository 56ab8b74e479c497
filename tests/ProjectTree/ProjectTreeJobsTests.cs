/*
 * A9-A14 through the ProjectTree context as the program joins it (ProjectTreeHost): one short test
 * a job, each sending the commands the sagas of 008 and the shell send, and checking the project
 * file, the tree, the files beside it, the bus events and the commands to the other contexts
 * (A2-A8 run through 008's own sagas: ApplicationJobsTests).
 */
using System.Text.Json;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.Responses;
using UniformResourceName;
using DeviceCommands = DeviceCommunication.Messages.Commands;
using PluginCommands = PluginsBridge.Messages.Commands;
using Resources = ProjectTree.Properties.Resources;

namespace Galtenix.Tests.ProjectTree;

/// <summary>
/// Runs A9 to A14 straight against the ProjectTree context through ProjectTreeHost. Each test first
/// builds a project with Create, Add or ProgramLinkedToTask. It then sends ProjectTree commands,
/// either through Ask for a reply or as plain Bus.Send for the build and write jobs. The checks
/// cover the tree's nodes, files in the test folder, events and commands in the host's Heard queue,
/// and log lines. The two private helpers at the end wrap the rename and file-name commands, and
/// ChangeFileName turns its result's two handlers into "renamed" or "refused".
/// </summary>
public sealed class ProjectTreeJobsTests : IDisposable
{
    private readonly ProjectTreeHost _host = new();

    public void Dispose() => _host.Dispose();

    [Fact]
    public async Task A9_Rename_TakesTheTaskLinksAlong_AndANameInUseFailsWithNothingChanged()
    {
        var (main, fast) = await _host.ProgramLinkedToTask();

        // Renaming the program also renames its link in task Fast.
        Assert.False((await Rename(main, "Worker")).IsFailure);
        Assert.Equal<string>(["Worker"], (await _host.Node(fast)).ProgramLinks);
        Assert.Equal("Worker", (await _host.Next<ComponentInstanceNameChangedEvent>(e => e.ComponentUId == main)).NewInstanceName);

        // "fast" is refused even though it differs from the task's name Fast only in case, and the
        // program keeps the name Worker.
        Assert.True((await Rename(main, "fast")).IsFailure);
        Assert.Equal("Worker", (await _host.Node(main)).Name);
    }

    [Fact]
    public async Task A10_SyncName_FileNameFromName_Rollback_AndAFileNameInUseIsRefused()
    {
        await _host.Create();
        var main = await _host.Add(_host.Root, "program", "Main");
        // Saving first puts Main.st on disk, so the file rename below has a file to move.
        await _host.Save();

        // This changes the name only, and the separate ChangeFileName step then moves Main.st to
        // Worker.st.
        Assert.False((await _host.Ask<SyncComponentNameResult>(h => new SyncComponentNameCommand(main, default, "Worker", h))).IsFailure);
        Assert.Equal("renamed", await ChangeFileName(main));
        Assert.Equal<string>([_host.PathOf("Worker.st")], (await _host.Node(main)).FileNames);
        Assert.False(File.Exists(_host.PathOf("Main.st")));

        // The rollback restores the name Main but leaves the file at Worker.st, which is why the
        // next step tries to rename the file back.
        await _host.Ask<RollbackComponentChangesResult>(h => new RollbackComponentChangesCommand(h.ResultChannel, main, default));
        Assert.Equal("Main", (await _host.Node(main)).Name);

        // A stray Main.st now takes the file name, so the rename back is refused. The node stays
        // on Worker.st and the stray file keeps its text.
        File.WriteAllText(_host.PathOf("Main.st"), "another file");
        Assert.Equal("refused", await ChangeFileName(main));
        Assert.Equal<string>([_host.PathOf("Worker.st")], (await _host.Node(main)).FileNames);
        Assert.Equal("another file", File.ReadAllText(_host.PathOf("Main.st")));
    }

    [Fact]
    public async Task A11_LinkAndUnlink_WithTheCanLinkCheckCountingTheLinksATaskRuns()
    {
        var (_, fast) = await _host.ProgramLinkedToTask();
        Assert.Equal("Fast", (await _host.Next<ProgramLinkedToTaskEvent>()).TaskName);

        // With one link already on Fast, 15 more pass the check, while 16 are refused with a
        // reason that names the task and the count 16.
        Assert.IsType<CanAddComponentResponse>(await _host.CanLink(fast, 15));
        var refusal = Assert.IsType<CanNotAddComponentResponse>(await _host.CanLink(fast, 16));
        Assert.Equal(string.Format(Resources.ProgramLinkLimitReached, "Fast", 16), refusal.Reason);

        // The link is removed by its index 0 and its name Main.
        Assert.False((await _host.Ask<RemoveComponentResult>(h => new RemoveProgramLinkFromTaskCommand(h, fast, 0, "Main"))).IsFailed);
        Assert.Empty((await _host.Node(fast)).ProgramLinks);
        Assert.Equal("Main", (await _host.Next<ProgramUnlinkedFromTaskEvent>()).LinkName);
    }

    [Fact]
    public async Task A12_ImportTags_AsksThePluginNamedByTheUrn_WithTheConfiguratorDevicesFileAndTagMap_ButNotFromAnotherKind()
    {
        await _host.Create();
        // The slave sits under a modbus master on rs485, and the configurator device Trm sits
        // under a configurator.
        var master = await _host.Add(await _host.Add(_host.Root, "rs485"), "modbusmaster");
        var slave = await _host.Add(master, "modbusslave", "Slave1");
        var trm = await _host.Add(await _host.Add(_host.Root, "configurator"), "configuratordevice", "Trm");
        var editor = Urn.FromNss("std_component_editor.plugin");

        Assert.False((await _host.Ask<ImportTagsResult>(h => new ImportTagsCommand(h, slave, trm, editor))).IsFailure);
        var sent = Assert.Single(_host.Heard.OfType<PluginCommands.ImportTagsCommand>());
        Assert.Equal((editor, slave, trm), (sent.PluginUrn, sent.SlaveDeviceComponentUId, sent.ConfiguratorDeviceComponentUId));
        // The device's file is Configurator/Trm.json in the project folder.
        Assert.Equal<string>([Path.Combine(_host.Folder, "Configurator", "Trm.json")], sent.ConfiguratorDeviceFileNames);
        Assert.Equal(ProjectTreeHost.TagMap, sent.TagMap);

        // With the slave and the configurator device swapped the import fails, and no second
        // plugin command is sent.
        Assert.True((await _host.Ask<ImportTagsResult>(h => new ImportTagsCommand(h, trm, master, editor))).IsFailure);
        Assert.Single(_host.Heard.OfType<PluginCommands.ImportTagsCommand>());
    }

    [Fact]
    public async Task A13_Build_GeneratesTheSourcesAndRunsFort_AndAnEmptyProgramFailsWithItsError()
    {
        await _host.ProgramLinkedToTask();
        var output = _host.PathOf("output");
        var bin = Path.Combine(output, "bin");

        await _host.Bus.Send(new BuildProjectCommand());
        // A successful build logs the bin folder and the two built files, and leaves generated
        // sources under output/sources.
        await _host.LogLine(l => l == string.Format(Resources.BuildSucceeded, bin, "application.zip, project.json"));
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(output, "sources"), "*", SearchOption.AllDirectories));

        // A Main.st that holds only a comment makes the next build fail. The error names the file,
        // and bin ends up empty even though the first build wrote files there.
        File.WriteAllText(_host.PathOf("Main.st"), "(* nothing yet *)\n");
        await _host.Bus.Send(new BuildProjectCommand());
        await _host.LogLine(l => l == string.Format(Resources.BuildFailed, "Demo"));
        Assert.Contains(_host.Log.Items, m => m.ToString().Contains("Main.st: the program is empty"));
        Assert.Empty(Directory.GetFiles(bin));
    }

    [Fact]
    public async Task A14_Write_BuildsAndSendsTheBuiltFilesToTheDevice()
    {
        await _host.ProgramLinkedToTask();

        await _host.Bus.Send(new WriteProjectToDeviceCommand());

        var sent = await _host.Next<DeviceCommands.WriteProjectToDeviceCommand>();
        Assert.Equal<string>(["application.zip", "project.json"], sent.FileNames);
        // Files[1] is project.json, following the FileNames order checked just above, and its
        // ProjectID is the host's ProjectUId.
        using var manifest = JsonDocument.Parse(sent.Files[1]);
        Assert.Equal(_host.ProjectUId.ToString(), manifest.RootElement.GetProperty("ProjectID").GetString());
        await _host.LogLine(l => l == string.Format(Resources.WriteSucceeded, "Demo"));
    }

    private Task<RenameComponentResult> Rename(Guid component, string name) =>
        _host.Ask<RenameComponentResult>(h => new RenameComponentCommand(component, default, name, h.ResultChannel));

    private async Task<string> ChangeFileName(Guid component)
    {
        var result = await _host.Ask<ChangeFileNameByComponentNameResult>(h => new ChangeFileNameByComponentNameCommand(h.ResultChannel, component, default));
        var outcome = "";
        // The first handler means the file was renamed and the second means it was refused.
        await result.Handle(() => Task.FromResult(outcome = "renamed"), () => Task.FromResult(outcome = "refused"));
        return outcome;
    }
}
