/*
 * E1-E7 through the configuration editor's extension root as the host joins it
 * (ConfigurationEditor.Application.CompositionRoot with the host's agents, a bus and a settings
 * provider with no setting, so the plug-in talks to its default simulated devices: DI-8 on
 * 127.0.0.1 and on the serial port "MOCK-USB0"). The bus stands for the program's: it records what
 * the plug-in sends, hands the events it handles back to it, and answers ProjectTree's tree query
 * with the device components added so far. Jobs: find devices, read and add them, the offline
 * catalogue, the parameter tree's connection, reading, writing and reboot, the component's tag
 * map, reset, reopen, save, revert and removal, a rename in the project tree (with ProjectTree on
 * the program's bus, ProjectTreeHost), and the input checks. Then the rules: which staged
 * device a new component takes, and a write that cannot reach the device.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using AgentModel.Contract;
using ConfigurationEditor.Application.ViewModels;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages.CommandResults;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.Events;
using ConfigurationEditor.Messages.Query;
using ConfigurationEditor.Messages.Responses;
using DotnetApplicationSettings;
using Galtenix.Tests.Plugins;
using Galtenix.Tests.ProjectTree;
using MessageBus;
using MessageBus.MessageHeaders;
using Ninject;
using ProjectTree.Messages.Events;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using UniformResourceName;
using EditorRoot = ConfigurationEditor.Application.CompositionRoot;
using RenameComponentCommand = ProjectTree.Messages.Commands.RenameComponentCommand;
using RenameComponentResult = ProjectTree.Messages.CommandResults.RenameComponentResult;

namespace Galtenix.Tests.ConfigurationEditor;

/// <summary>
/// Each test builds a fresh EditorRoot through Run, wired to the private Bus, an error recorder and
/// NoSettings, then drives presenters that it opens through the root's document factories. Adding
/// opens the device-adding presenter. AddToProject and Add do the project tree's part: they answer
/// its add requests with AddNewDeviceCommand and record each successful component in
/// Bus.Components, which the Bus returns to tree queries. OnlineDevice chains these steps and waits
/// until the parameter tree is online with all 27 parameters. Messages reach the root from the
/// thread pool through Deliver or Ask, and Dispose resets the root, deletes the folder and compares
/// the recorded errors with _expectedErrors.
/// </summary>
public sealed class ConfigurationEditorTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary directory; Add uses it as the default project path
    /// and Dispose deletes it recursively.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("galtenix-configurator-").FullName;
    /// <summary>
    /// Errors that the root reports land here; Dispose asserts that their count equals
    /// _expectedErrors.
    /// </summary>
    private readonly Headless.Recorder<Exception> _errors = new();
    private readonly Bus _bus = new();
    /// <summary>
    /// Assigned in Run, or in the rename test, before any presenter is made; Dispose checks for
    /// null so that it sends a reset only to a root that was built.
    /// </summary>
    private EditorRoot _root = null!;
    /// <summary>
    /// Stays 0 unless a test expects the root to report failures, as the numbered-name test does
    /// with 3.
    /// </summary>
    private int _expectedErrors;

    [Fact]
    public Task Find_InARange_AtAnAddress_AndOnUsb_FindsTheSimulatedDevices_WithTheirTemplate() => Run(async () =>
    {
        var adding = await Adding();

        // A null return means the search was accepted; a refused search returns its message, as
        // the next test shows.
        Assert.Null(await adding.SearchTcpRange("127.0.0.1", "127.0.0.1"));
        Assert.Equal("100000001", Assert.Single(adding.Found).Info.FactoryNumber);
        // Assert.Single after this second search shows that each search replaces Found rather than
        // adding to it.
        Assert.Null(await adding.SearchTcpAddress("127.0.0.1"));
        var tcp = Assert.Single(adding.Found);
        Assert.Equal(("DI-8", "V1.0"), (tcp.Template?.Name, tcp.Template?.FirmwareVersion));
        Assert.Null(await adding.SearchUsb());
        Assert.Equal("MOCK-USB0", Assert.Single(adding.Found).Info.SerialPort);
    });

    [Fact]
    public Task Search_IsRefusedForABadAddress_WithItsMessage() => Run(async () =>
    {
        var adding = await Adding();

        Assert.Contains("Invalid format for value", await adding.SearchTcpAddress("no address"));
        Assert.StartsWith("End address: Input cannot be empty", await adding.SearchTcpRange("127.0.0.1", ""));
        // Neither refused search adds anything to Found.
        Assert.Empty(adding.Found);
    });

    [Fact]
    public Task FoundDevice_IsRead_AndAddedToTheProjectOnce() => Run(async () =>
    {
        var adding = await Adding();
        await adding.SearchTcpAddress("127.0.0.1");
        var found = adding.Found[0];

        await adding.ReadConfiguration(found);
        // Reading fills the found entry's Configuration summary before the entry is added to the
        // project.
        Assert.Equal("6 catalogues, 27 parameters", found.Configuration);
        var (_, result) = await AddToProject(adding, found);

        Assert.False(result.IsFailure);
        // The file is named after the device and placed in a Configurator subfolder of the path
        // carried by the AddNewDeviceCommand.
        Assert.Equal(Path.Combine(_folder, "Configurator", "DI-8.json"), Assert.Single(result.FileNames));
        Assert.Contains("\"FactoryNumber\": \"100000001\"", File.ReadAllText(result.FileNames[0]));
        // Adding the same found device a second time is refused, and the refusal shows up in the
        // presenter's Status.
        await adding.AddToProject([found]);
        Assert.Contains("already in the project: DI-8 No. 100000001", adding.Status);
    });

    [Fact]
    public Task Catalogue_ListsTheSampleDevice_AndAddsItAsAnOfflineDevice() => Run(async () =>
    {
        var adding = await Adding();

        var entry = Assert.Single(adding.ReadCatalogue());
        Assert.Equal(("DI-8", "V1.0"), (entry.Info.Name, entry.Info.FirmwareVersion));
        await adding.AddFromCatalogue(entry);

        Assert.Equal("Asked to add the offline device DI-8 to the project.", adding.Status);
        // Adding from the catalogue only publishes an AddDeviceRequestCreatedEvent; the test then
        // plays the project tree by sending AddNewDeviceCommand with that name.
        var request = _bus.Sent.OfType<AddDeviceRequestCreatedEvent>().Single();
        var result = await Add(request.DeviceName);
        Assert.False(result.IsFailure);
        Assert.True(File.Exists(result.FileNames[0]));
    });

    [Fact]
    public Task ParameterTree_GoesOnline_ReadsTheConfiguration_Polls_AndDisconnects() => Run(async () =>
    {
        var tree = await OnlineDevice();

        // The first toggle starts polling and the second one stops it.
        await tree.TogglePolling();
        Assert.True(tree.IsPolling);
        await tree.TogglePolling();
        Assert.Equal("Polling stopped.", tree.Status);
        tree.Disconnect();
        Assert.Equal("disconnected", tree.ConnectionState);
        // Disconnect changes the state at once, but Connect completes later, so the test waits for
        // "online".
        tree.Connect();
        await Headless.Until(() => tree.ConnectionState == "online", () => tree.ConnectionState);
        // The online event carries the component's id as its correlation id.
        Assert.Contains(_bus.Sent, m => m is DeviceIsOnlineEvent e && e.CorrelationId == tree.ComponentUId);
    });

    [Fact]
    public Task ParameterTree_ReadsAll_WritesAPreparedValue_AndReboots() => Run(async () =>
    {
        var tree = await OnlineDevice();
        // The parameter at Modbus address 0x3000 is the one that this test and the later tests
        // prepare and write.
        var address = Parameter(tree, "0x3000");

        await tree.ReadAll();
        Assert.Equal("Read 27 parameters.", tree.Status);
        Assert.Null(await tree.Prepare(address, "5"));
        await tree.WritePrepared();
        Assert.Equal("Wrote 1 parameters.", tree.Status);
        ((RangedParameter<ulong?>)address).DeviceValue = null;
        await tree.ReadAll();
        Assert.Equal(5UL, address.DeviceValue);
        await tree.Reboot();
        Assert.Equal("The device was rebooted.", tree.Status);
    });

    [Fact]
    public Task Component_AnswersItsTagMap_IsReopenedAfterReset_SavedReverted_AndRemoved() => Run(async () =>
    {
        var tree = await OnlineDevice();
        var id = tree.ComponentUId;

        Assert.StartsWith("{\"Parameters\":[", (await Ask<TagMapResponse>(h => new GetTagMapQuery(h) { ComponentUId = id })).TagMap);
        // Reset drops the device from the open tree; a tree created afterwards for the same id
        // loads it again.
        Assert.False((await Ask<ResetResult>(h => new ResetCommand(h))).IsFailure);
        Assert.Null(tree.Device);
        var reopened = await Tree(id);
        await Headless.Until(() => reopened.Device is not null, () => reopened.Status);

        // Save keeps 7, then 9 is prepared, and Revert brings back the saved 7 and clears the
        // modified flag.
        Assert.Null(await reopened.Prepare(Parameter(reopened, "0x3000"), "7"));
        await reopened.Save();
        Assert.Null(await reopened.Prepare(Parameter(reopened, "0x3000"), "9"));
        await reopened.Revert();
        Assert.Equal(7UL, Parameter(reopened, "0x3000").PreparedValue);
        Assert.False(reopened.IsModified);

        // The removal event arrives as the bus would deliver it; clearing Components also keeps
        // the component out of later tree queries.
        await Deliver(new ComponentRemovedEvent(id));
        _bus.Components.Clear();
        Assert.Null(reopened.Device);
        // After the removal, a tag map query for the same id fails.
        Assert.True((await Ask<TagMapResponse>(h => new GetTagMapQuery(h) { ComponentUId = id })).IsFailure);
    });

    [Fact]
    public Task Rename_InTheProjectTree_RenamesTheDevicesTabAndItsFile() => Headless.Run(async () =>
    {
        // ProjectTreeHost's bus takes the place of the private Bus, and the kernel's
        // "ConfigurationEditor" endpoint is swapped for this root so that the project tree talks
        // to the instance under test.
        using var host = new ProjectTreeHost();
        _root = new EditorRoot(_errors, new Headless.Recorder<LogMessage>(), host.Bus, new NoSettings());
        host.Kernel.RemoveBinding(host.Kernel.GetBindings(typeof(IMessageEndPoint)).Single(b => b.Metadata.Name == "ConfigurationEditor"));
        host.Kernel.Bind<IMessageEndPoint>().ToConstant(_root).Named("ConfigurationEditor");
        await host.Create();
        await host.Add(host.Root, "configurator");
        var adding = await Adding();
        await adding.SearchTcpAddress("127.0.0.1");
        await adding.AddToProject(adding.Found);
        // Here the project tree itself answers the add request, so the test waits for the file
        // instead of calling Add.
        await Headless.Until(() => File.Exists(Path.Combine(host.Folder, "Configurator", "DI-8.json")), () => adding.Status);
        var node = (await host.Tree()).Nodes.Single(n => n.Name == "DI-8");
        var tree = await Tree(node.UniqueId);
        await Headless.Until(() => tree.Device?.Parameters.CollectParameters().Count == 27, () => tree.Status);

        // The rename goes to ProjectTree; the editor answers it by renaming the device's file and
        // the tab's title.
        Assert.False((await host.Ask<RenameComponentResult>(h => new RenameComponentCommand(node.UniqueId, default, "Pump", h.ResultChannel))).IsFailure);

        var file = Path.Combine(host.Folder, "Configurator", "Pump.json");
        await Headless.Until(() => File.Exists(file) && tree.Title == "Pump", () => $"{tree.Title}, {string.Join(", ", host.Errors.Items)}");
        Assert.Equal<string>([file], (await host.Node(node.UniqueId)).FileNames);
        Assert.Equal(file, tree.Device!.GetFilePath().Single());
        // The file name recorded when the component was created must no longer exist.
        Assert.False(File.Exists(node.FileNames[0]));
    });

    [Fact]
    public Task Prepare_RefusesTextThatIsNoNumber_ANumberOutOfRange_AndABadSubnetMask() => Run(async () =>
    {
        var tree = await OnlineDevice();
        var address = Parameter(tree, "0x3000");

        // Each refused value returns its message, and none of them stays prepared.
        Assert.Contains("Invalid format for value", await tree.Prepare(address, "abc"));
        Assert.Contains("Out of value range", await tree.Prepare(address, "300"));
        Assert.Contains("Invalid subnet mask format", await tree.Prepare(Parameter(tree, "0x4101"), "255.0.255.0"));
        Assert.False(tree.HasPreparedValues);
    });

    [Fact]
    public Task NewComponent_TakesTheStagedDeviceByItsNameOrANumberedName_AndFailsOtherwise() => Run(async () =>
    {
        var adding = await Adding();
        await adding.SearchTcpAddress("127.0.0.1");
        // After this, a staged device named DI-8 is waiting for a component.
        await adding.AddToProject(adding.Found);

        // A name that is neither the staged name nor a numbered form of it fails.
        Assert.True((await Add("DI-8x")).IsFailure);
        // The staged name fails when a 300-character path takes the place of the project folder.
        Assert.True((await Add("DI-8", new string('x', 300))).IsFailure);
        // "DI-8_2" is accepted as a numbered name and gives DI-8_2.json in the test folder.
        Assert.Equal(Path.Combine(_folder, "Configurator", "DI-8_2.json"), (await Add("DI-8_2")).FileNames.Single());
        // Once the staged device is taken, the plain name fails as well.
        Assert.True((await Add("DI-8")).IsFailure);
        // The three failed adds above are reported to the error recorder, which Dispose checks.
        _expectedErrors = 3;
    });

    [Fact]
    public Task Write_ToADisconnectedDevice_Fails_AndKeepsTheValuePrepared() => Run(async () =>
    {
        var tree = await OnlineDevice();
        Assert.Null(await tree.Prepare(Parameter(tree, "0x3000"), "5"));
        tree.Disconnect();

        await tree.WritePrepared();

        // A write that cannot reach the device ends with a status and leaves the values prepared
        // for a later attempt.
        Assert.EndsWith("the values stay prepared.", tree.Status);
        Assert.True(tree.HasPreparedValues);
    });

    private Task Run(Func<Task> body) => Headless.Run(async () =>
    {
        _root = new EditorRoot(_errors, new Headless.Recorder<LogMessage>(), _bus, new NoSettings());
        // Root must be set before the body runs, because the Bus hands the events it receives back
        // to it.
        _bus.Root = _root;
        await body();
    });

    /// <summary>
    /// Each call opens a new adding document under a fresh id.
    /// </summary>
    private async Task<OnlineDeviceAddingPresenter> Adding() =>
        (OnlineDeviceAddingPresenter)await Factory(OnlineDeviceAddingPresenter.DocumentUrnOf).CreateDocument(Guid.NewGuid());

    /// <summary>
    /// The presenter loads the device for the component id asynchronously, which is why callers
    /// wait with Headless.Until.
    /// </summary>
    private async Task<ParameterTreePresenter> Tree(Guid id) =>
        (ParameterTreePresenter)await Factory(ParameterTreePresenter.DocumentUrnOf).CreateDocument(id);

    /// <summary>
    /// Single throws when no factory, or more than one, has the given URN.
    /// </summary>
    private EditorModule.MessageSystem.IDocumentFactoryV2 Factory(Urn urn) => _root.GetDocumentFactory().Single(f => f.DocumentUrn == urn);

    /// <summary>The device at 127.0.0.1 added to the project; its tree once it is online with its configuration read.</summary>
    private async Task<ParameterTreePresenter> OnlineDevice()
    {
        var adding = await Adding();
        await adding.SearchTcpAddress("127.0.0.1");
        var (id, _) = await AddToProject(adding, adding.Found[0]);
        var tree = await Tree(id!.Value);
        // Both the online state and the full set of 27 parameters are awaited; on timeout the
        // message shows the state and the status.
        await Headless.Until(() => tree.ConnectionState == "online" && tree.Device?.Parameters.CollectParameters().Count == 27,
            () => $"{tree.ConnectionState}, {tree.Status}");
        return tree;
    }

    /// <summary>What ProjectTree does with an add request: the component is made in the project folder.</summary>
    private async Task<(Guid?, AddNewDeviceResult)> AddToProject(OnlineDeviceAddingPresenter adding, OnlineDeviceAddingPresenter.FoundDevice found)
    {
        await adding.AddToProject([found]);
        // Last picks the request made by this call, because earlier requests stay in Sent.
        var request = _bus.Sent.OfType<AddDeviceRequestCreatedEvent>().Last();
        Assert.Equal(("DI-8", "urn:configuratorV2:online_device_adding_editor.extension"), (request.DeviceName, request.DeviceEditorUrn.ToString()));
        var result = await Add(request.DeviceName);
        // The result's CorrelationId is the id that Add chose for the component; it is null when
        // the add failed.
        return (result.IsFailure ? null : result.CorrelationId, result);
    }

    private async Task<AddNewDeviceResult> Add(string name, string? folder = null)
    {
        var id = Guid.NewGuid();
        // Only successful components are recorded, so the Bus returns only those to tree queries.
        var result = await Ask<AddNewDeviceResult>(h => new AddNewDeviceCommand(h) { CorrelationId = id, DeviceName = name, Path = folder ?? _folder });
        if (!result.IsFailure)
            _bus.Components.Add(new ProjectTreeNode { UniqueId = id, Name = name, FileNames = result.FileNames });
        return result;
    }

    private async Task<T> Ask<T>(Func<ReturnAddressHeader<T>, Message> make)
    {
        // With asynchronous continuations, the awaiting test does not run inside the reply
        // callback; TrySetResult ignores any second reply.
        var reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await Deliver(make(new ReturnAddressHeader<T>(new ReturnAddress("Tests").CreateSingleMessageChannel<T>(r =>
        {
            reply.TrySetResult(r);
            return Task.CompletedTask;
        }))));
        // WaitAsync throws a TimeoutException if no reply arrives within Headless.Timeout.
        return await reply.Task.WaitAsync(Headless.Timeout);
    }

    /// <summary>Hands the message to the root the way the bus does: from the thread pool, not the UI thread.</summary>
    private Task Deliver(Message message) => Task.Run(() => _root.Handle(message));

    /// <summary>
    /// Single throws if no parameter, or more than one, has the address.
    /// </summary>
    private static Parameter Parameter(ParameterTreePresenter tree, string address) =>
        tree.Device!.Parameters.CollectParameters().Single(p => p.ModbusInfo.Address == address);

    public void Dispose()
    {
        // Stops the device services of the test's root before its folder goes.
        if (_root is not null)
            Ask<ResetResult>(h => new ResetCommand(h)).Wait(Headless.Timeout);
        // The error count is checked only after the reset and the folder's removal.
        Directory.Delete(_folder, true);
        Assert.Equal(_expectedErrors, _errors.Items.Count);
    }

    /// <summary>The program's bus as the plug-in meets it.</summary>
    private sealed class Bus : IMessageBus
    {
        /// <summary>
        /// Set by Run; the rename test uses the host's bus and leaves it unset.
        /// </summary>
        public EditorRoot Root = null!;
        /// <summary>
        /// A concurrent queue, because the root sends from thread-pool threads.
        /// </summary>
        public readonly ConcurrentQueue<Message> Sent = new();
        public readonly List<ProjectTreeNode> Components = [];

        public Task Send(Message message)
        {
            Sent.Enqueue(message);
            // A tree query gets a copy of Components; events the root can handle go back to it on
            // the thread pool; anything else is only recorded.
            return message switch
            {
                LoadProjectTreeQuery q => q.Header.ResultChannel.Send(new ProjectTreeResponse { Nodes = [.. Components] }),
                MessageBus.Event e when Root.CanHandle(e) => Task.Run(() => Root.Handle(e)),
                _ => Task.CompletedTask
            };
        }
    }

    /// <summary>
    /// Load returns null for every key, so the plug-in uses its defaults.
    /// </summary>
    private sealed class NoSettings : ISettingsProvider
    {
        public Task Save(string settingKey, string value) => Task.CompletedTask;
        public Task<string?> Load(string settingKey) => Task.FromResult<string?>(null);
        public Task<T?> LoadAs<T>(string settingKey, IFormatProvider? provider) where T : struct, IParsable<T> => Task.FromResult<T?>(null);
    }
}
