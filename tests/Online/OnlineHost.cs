/*
 * Online debugging as the program joins it, for tests/Online: a Ninject kernel with the MessageBroker
 * and the contexts bound as the named endpoints the program binds ("OnlineModeContext",
 * "DeviceCommunicationContext", "PluginsBridgeContext" with the program editor as its one plug-in,
 * "ProjectTreeContext", "ExtensionsBridge" with no extensions), the shell's plug-in event handler,
 * and the language-server proxy loaded from <output>/CoreServices, which starts the castle stand-in.
 * The shell ("JalmenexGaltenix") is a spy that hears every event and opens an editor tab the way
 * the dock does (the program editor's document factory). The project (program Main in task Fast)
 * is made through ProjectTree and saved; the PLC stand-in on a free 127.0.0.1 port runs that saved
 * revision, and the device is connected.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using AgentModel.Contract;
using AgentModel.Implementations;
using Avalonia.Threading;
using EditorModule.MessageSystem;
using JalmenexGaltenix.Infrastructure.Adapters;
using JalmenexGaltenix.Infrastructure.ProgramEditor;
using JalmenexGaltenix.Messages.CommandResults;
using JalmenexGaltenix.Messages.Commands;
using JalmenexGaltenix.Messages.Events;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.Commands;
using MessageBus;
using MessageBus.MessageHeaders;
using MicroKernel;
using Ninject;
using PluginsBridge.Application.Messages;
using Application;
using Application.Messages;
using Application.Messages.MainPresenter;
using Application.Messages.ProjectTree;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using DeviceCommands = DeviceCommunication.Messages.Commands;
using DeviceResults = DeviceCommunication.Messages.CommandResults;
using DeviceConnectedEvent = DeviceCommunication.Messages.Events.DeviceConnectedEvent;

namespace Galtenix.Tests.Online;

internal sealed class OnlineHost : IAsyncDisposable
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);

    /// <summary>The device ends a session no call used for this long (a minute by default).</summary>
    public const int SessionTimeoutSeconds = 4;

    public const string Program = """
        PROGRAM Main
        VAR
          counter : INT := 5;
          flag : BOOL;
        END_VAR
        counter := counter + 1;
        IF flag THEN
          counter := 0;
        END_IF
        END_PROGRAM
        """;

    public readonly string Folder = Directory.CreateTempSubdirectory("galtenix-online-").FullName;
    public readonly Recorder Errors = new();
    public readonly Recorder Log = new();
    public readonly ConcurrentQueue<Message> Heard = new();
    public readonly Guid ProjectUId = Guid.NewGuid();
    public readonly StandardKernel Kernel = new();
    public readonly IMessageBus Bus;
    public readonly ProgramEditorCompositionRoot Editor;
    public readonly ConcurrentDictionary<Guid, ProgramEditorPresenter> Tabs = new();
    private readonly int _port;
    private Process? _device;

    public OnlineHost()
    {
        Kernel.Bind<IAgent<Exception>>().ToConstant(Errors);
        Kernel.Bind<IAgent<LogMessage>, ISyncAgent<LogMessage>>().ToConstant(Log);
        Kernel.Bind<IMessageBus, MessageBroker>().To<MessageBroker>().InSingletonScope();
        Kernel.Bind<ICancellationAgent>().To<CancellationAgent>().InSingletonScope();
        Kernel.Bind<IReturnAddress>().ToConstant(new ReturnAddress("Tests"));
        Kernel.Bind<IEventHandler, IAgent<IPluginEventHandlerMessage>>().To<PluginEventHandler>().InSingletonScope();
        Kernel.Bind<PluginCompositionRoot>().To<ProgramEditorCompositionRoot>().InSingletonScope();
        Kernel.Bind<IMessageEndPoint>().To<OnlineMode.CompositionRoot>().InSingletonScope().Named("OnlineModeContext");
        Kernel.Bind<IMessageEndPoint>().To<DeviceCommunication.CompositionRoot>().InSingletonScope().Named("DeviceCommunicationContext");
        Kernel.Bind<IMessageEndPoint>().To<PluginsBridge.CompositionRoot>().InSingletonScope().Named("PluginsBridgeContext");
        Kernel.Bind<IMessageEndPoint>().To<global::ProjectTree.CompositionRoot>().InSingletonScope().Named("ProjectTreeContext");
        Kernel.Bind<IMessageEndPoint>().To<ExtensionsBridge.CompositionRoot>().InSingletonScope().Named("ExtensionsBridge");
        Kernel.Bind<IMessageEndPoint>().ToConstant(new Shell(this)).Named("JalmenexGaltenix");
        new AssemblyLoader().BindCoreServices(Kernel, Path.Combine(AppContext.BaseDirectory, "..", "..", "out", "CoreServices"), Log);
        Bus = Kernel.Get<IMessageBus>();
        Editor = (ProgramEditorCompositionRoot)Kernel.Get<PluginCompositionRoot>();
        _port = FreePort();
    }

    public string ProjectFile => Path.Combine(Folder, "Demo.galtenix");

    public Guid Main { get; private set; }

    public Guid Fast { get; private set; }

    public string MainFile { get; private set; } = string.Empty;

    /// <summary>
    /// Creates the project as 008's create saga does (ProjectCreationStartedEvent, then ProjectTree),
    /// adds program Main with the test program and task Fast running it, saves it, puts that revision
    /// (or another) on the PLC stand-in and connects to the device the way Device > Connect does.
    /// </summary>
    public async Task Start(string? deviceRevision = null)
    {
        await Bus.Send(new ProjectCreationStartedEvent([], ProjectFile, ProjectUId));
        Assert.False((await Ask<CreateNewProjectResult>(h => new CreateNewProjectCommand(h, "demo.zip", "DEMO", ProjectFile, "Standard", "Tester", ProjectUId, new Version(1, 2, 3, 4)))).IsFailure);
        var tree = await Tree();
        Main = await Add(tree.Nodes.Single(n => n.ParentUId == Guid.Empty).UniqueId, "program", "Main");
        Fast = await Add(tree.Nodes.Single(n => n.Kind == "TaskManager").UniqueId, "task", "Fast");
        Assert.False((await Ask<AddProgramLinksToTaskResult>(h => new AddProgramLinksToTaskCommand(h, Fast, [0], ["Main"]))).IsFailure);
        MainFile = (await Tree()).Nodes.Single(n => n.UniqueId == Main).FileNames.First();
        await File.WriteAllTextAsync(MainFile, Program);
        await Ask<SaveProjectResult>(h => new SaveProjectCommand(h));

        await StartDevice(deviceRevision ?? JsonNode.Parse(await File.ReadAllTextAsync(ProjectFile))!["Revision"]!.ToString());
        await Bus.Send(new DeviceCommands.StartDevicePollingCommand { Login = "admin", Password = "secret", IpAddress = "127.0.0.1", Port = _port.ToString() });
        await Next<DeviceConnectedEvent>();
    }

    public async Task<Guid> Add(Guid parent, string targetComponentId, string name)
    {
        var uniqueId = Guid.NewGuid();
        Assert.False((await Ask<AddNewComponentResult>(h => new AddNewComponentCommand(h, uniqueId, parent, Guid.Empty, targetComponentId, name))).IsFailure);
        return uniqueId;
    }

    public Task<ProjectTreeResponse> Tree() => Ask<ProjectTreeResponse>(h => new LoadProjectTreeQuery(h));

    /// <summary>Device > Online mode on: ProjectTree adds the project's id and revision.</summary>
    public Task<OnlineMode.Messages.CommandResults.EnableOnlineModeResult> Enable() =>
        Ask<OnlineMode.Messages.CommandResults.EnableOnlineModeResult>(h => new global::ProjectTree.Messages.Commands.EnableOnlineModeCommand(h));

    /// <summary>Device > Online mode off; true when it was switched off.</summary>
    public async Task<bool> Disable()
    {
        var result = await Ask<OnlineMode.Messages.CommandResults.DisableOnlineModeResult>(h => new OnlineMode.Messages.Commands.DisableOnlineModeCommand(h));
        var off = false;
        await result.Handle(() => Task.FromResult(off = true), () => Task.CompletedTask);
        return off;
    }

    /// <summary>Opens the program's tab as the project tree does (through the shell's dock) and waits until it is loaded.</summary>
    public async Task<ProgramEditorPresenter> Open(Guid componentUId)
    {
        var result = await Ask<OpenComponentEditorTabResult>(h => new OpenComponentEditorTabCommand(h.ResultChannel, Editor.DocumentUrn, componentUId));
        var presenter = Tabs[componentUId];
        await Until(() => presenter.IsLoaded ? presenter : null, "the tab loaded");
        return presenter;
    }

    /// <summary>The user closes the tab.</summary>
    public void Close(ProgramEditorPresenter tab)
    {
        tab.OnClose();
        Tabs.TryRemove(tab.ComponentUId, out _);
    }

    /// <summary>
    /// 008's reset-all saga, run before a project is opened: plug-ins (the program editor stops the
    /// language server), extensions, ProjectTree and OnlineMode are reset; the shell's seats (dock,
    /// presenters) let the tabs go and answer at once.
    /// </summary>
    public async Task ResetAll()
    {
        var reset = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var shell = AgentModel.Agent.Start("shell", message =>
        {
            if (message is CloseAllDocuments)
                Tabs.Clear();
            return message switch { ResetTree m => m.OnReset(), ResetProject m => m.OnReset(), _ => Task.CompletedTask };
        }, _ => Task.FromResult<object>(null!));
        await new ResetAllOrchestratorFactory(Errors, Log, Bus, shell, shell, new ReturnAddress("Tests"))
            .Create(new ResetAllContext(shell, AgentModel.Trigger.Create(() => Task.FromResult(reset.TrySetResult(true)),
                () => Task.FromResult(reset.TrySetResult(false)), AgentModel.Timeout.AsInfinite())))
            .Start();
        Assert.True(await reset.Task.WaitAsync(Timeout));
    }

    /// <summary>Sends the command made with a fresh reply header and waits for the reply.</summary>
    public async Task<T> Ask<T>(Func<ReturnAddressHeader<T>, Message> make)
    {
        var reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await Bus.Send(make(new ReturnAddressHeader<T>(new ReturnAddress("Tests").CreateSingleMessageChannel<T>(r =>
        {
            reply.TrySetResult(r);
            return Task.CompletedTask;
        }))));
        return await reply.Task.WaitAsync(Timeout);
    }

    public Task<T> Next<T>(Func<T, bool>? match = null) where T : Message =>
        Until(() => Heard.OfType<T>().FirstOrDefault(m => match?.Invoke(m) ?? true), typeof(T).Name);

    public static async Task<T> Until<T>(Func<T?> probe, string what)
    {
        var end = DateTime.UtcNow + Timeout;
        while (true)
        {
            if (probe() is { } found)
                return found;
            Assert.True(DateTime.UtcNow < end, "Timed out waiting for " + what);
            await Task.Delay(20);
        }
    }

    private async Task StartDevice(string revision)
    {
        var deviceFolder = Directory.CreateDirectory(Path.Combine(Folder, "device"));
        File.WriteAllText(Path.Combine(deviceFolder.FullName, "state.json"), JsonSerializer.Serialize(new
        {
            Autorun = true, ProjectID = ProjectUId.ToString(), ProjectRevision = revision, ProjectName = "Demo"
        }));
        Directory.CreateDirectory(Path.Combine(deviceFolder.FullName, "files"));
        File.WriteAllText(Path.Combine(deviceFolder.FullName, "files", "application.bin"), "built");
        var listening = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _device = new Process
        {
            StartInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "..", "..", "out", "Stubs", "PlcStandIn", "PlcStandIn"),
                [_port.ToString(), "--dir", deviceFolder.FullName, "--user", "admin", "--password", "secret", "--session-timeout", SessionTimeoutSeconds.ToString()])
            {
                RedirectStandardOutput = true
            }
        };
        _device.OutputDataReceived += (_, e) => { if (e.Data?.Contains("listening") == true) listening.TrySetResult(); };
        _device.Start();
        _device.BeginOutputReadLine();
        await listening.Task.WaitAsync(Timeout);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Stops device polling and the language server, then the device (also when a test failed); no
    /// error may have been reported.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            await Ask<DeviceResults.StopDevicePollingResult>(h => new DeviceCommands.StopDevicePollingCommand(h));
            var stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            await Kernel.Get<IAgent<ILanguageServerMessage>>().Send(new StopV2(() => { stopped.TrySetResult(); return Task.CompletedTask; }));
            await stopped.Task.WaitAsync(Timeout);
        }
        finally
        {
            if (_device is { HasExited: false }) _device.Kill();
            if (_device is not null) await _device.WaitForExitAsync();
            _device?.Dispose();
            try { Directory.Delete(Folder, recursive: true); }
            catch (IOException) { }
        }

        Assert.Empty(Errors.Items);
    }

    /// <summary>The error and log agents: keep what they are sent.</summary>
    internal sealed class Recorder : IAgent<Exception>, IAgent<LogMessage>, ISyncAgent<LogMessage>
    {
        private readonly ConcurrentQueue<object> _items = new();
        public IReadOnlyList<object> Items => [.. _items];
        public string Name => "Recorder";
        public Task Send(Exception message) { _items.Enqueue(message); return Task.CompletedTask; }
        public Task Send(LogMessage message) { _items.Enqueue(message); return Task.CompletedTask; }
        public void Post(LogMessage message) => _items.Enqueue(message);
        public StopWaiting Stop() => new(Task.CompletedTask);
    }

    /// <summary>
    /// The shell: hears every event and command sent to it, opens (or activates) a component's tab
    /// through the document factory of the tab's URN as the dock does, and shows no windows.
    /// </summary>
    private sealed class Shell(OnlineHost host) : IMessageEndPoint
    {
        public async Task Handle(Message message)
        {
            host.Heard.Enqueue(message);
            if (message is OpenComponentEditorTabCommand open)
            {
                if (open.PluginUrn == host.Editor.DocumentUrn && !host.Tabs.ContainsKey(open.ComponentUId))
                    host.Tabs[open.ComponentUId] = (ProgramEditorPresenter)await Dispatcher.UIThread.InvokeAsync(() => host.Editor.CreateDocument(open.ComponentUId));
                await open.Header.ResultChannel.Send(host.Tabs.ContainsKey(open.ComponentUId)
                    ? OpenComponentEditorTabResult.AsSuccessfully()
                    : OpenComponentEditorTabResult.AsFailure());
            }
        }

        public bool CanHandle(MessageBus.Event @event) => true;

        public Task UnhandledError(Exception exception) => Task.FromException(exception);
    }
}
