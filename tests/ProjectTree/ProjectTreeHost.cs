/*
 * The ProjectTree context as the program joins it, for the tests of tests/ProjectTree: a Ninject
 * kernel with the MessageBroker, the host's constants (error and log agents, cancellation agent,
 * return address) and ProjectTree.CompositionRoot bound as the endpoint "ProjectTreeContext"; a spy
 * endpoint hears the events and stands for the contexts ProjectTree and 008 send commands to
 * (DeviceCommunication, PluginsBridge, ExtensionsBridge, OnlineMode, the configuration editor),
 * answering them with success (the configuration editor's tag map is TagMap). The project lives
 * in a temporary folder; the demo target and the fort stand-in sit beside the test assembly.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using AgentModel.Contract;
using AgentModel.Implementations;
using MessageBus;
using MessageBus.MessageHeaders;
using Ninject;
using ProjectTree.Messages.CommandResults;
using ProjectTree.Messages.Commands;
using ProjectTree.Messages.Query;
using ProjectTree.Messages.Responses;
using AddNewDeviceCommand = ConfigurationEditor.Messages.Commands.AddNewDeviceCommand;
using AddNewDeviceResult = ConfigurationEditor.Messages.CommandResults.AddNewDeviceResult;
using GetTagMapQuery = ConfigurationEditor.Messages.Query.GetTagMapQuery;
using TagMapResponse = ConfigurationEditor.Messages.Responses.TagMapResponse;
using DeviceCommands = DeviceCommunication.Messages.Commands;
using DeviceResults = DeviceCommunication.Messages.CommandResults;
using ExtensionsCommands = ExtensionsBridge.Messages.Commands;
using ExtensionsResults = ExtensionsBridge.Messages.CommandResults;
using OnlineCommands = OnlineMode.Messages.Commands;
using OnlineResults = OnlineMode.Messages.CommandResults;
using PluginCommands = PluginsBridge.Messages.Commands;
using PluginResults = PluginsBridge.Messages.CommandResults;

namespace Galtenix.Tests.ProjectTree;

/// <summary>
/// Joins the real ProjectTree composition root to a MessageBroker in a Ninject kernel, next to Spy
/// endpoints that record what ProjectTree sends to other contexts and reply with success. The tests
/// talk to it through Ask, which sends a command with a one-shot reply channel and waits up to 60
/// seconds for the reply. Create must run before the helpers that use Root or TaskManager, because
/// Create fills both from the loaded tree. Next, LogLine and Until poll the recorded queues until a
/// match turns up or time runs out. Dispose deletes the test folder and ignores an IOException.
/// </summary>
internal sealed class ProjectTreeHost : IDisposable
{
    /// <summary>
    /// Both Ask and Until stop waiting after this long.
    /// </summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
    /// <summary>
    /// The IDE version sent with CreateNewProjectCommand.
    /// </summary>
    public static readonly Version IdeVersion = new(1, 2, 3, 4);
    /// <summary>
    /// The Spy answers every GetTagMapQuery with this tag map, and A12 checks that it is passed on
    /// unchanged.
    /// </summary>
    public const string TagMap = "{\"Tags\":[]}";

    /// <summary>
    /// Each host gets its own temporary folder, so tests do not share project files.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory("galtenix-tree-").FullName;
    public readonly Recorder<Exception> Errors = new();
    public readonly Recorder<LogMessage> Log = new();
    /// <summary>
    /// Holds everything any Spy received, both commands and events.
    /// </summary>
    public readonly ConcurrentQueue<Message> Heard = new();
    public readonly StandardKernel Kernel = new();
    public readonly IMessageBus Bus;
    /// <summary>
    /// The id the project is created with, which A14 finds again in the written manifest.
    /// </summary>
    public readonly Guid ProjectUId = Guid.NewGuid();
    /// <summary>
    /// Both are Guid.Empty until Create reads the new tree.
    /// </summary>
    public Guid Root, TaskManager;

    public ProjectTreeHost()
    {
        Kernel.Bind<IAgent<Exception>>().ToConstant(Errors);
        Kernel.Bind<IAgent<LogMessage>>().ToConstant(Log);
        // One singleton is bound under both IMessageBus and MessageBroker, so every resolve under
        // either type gets the same broker.
        Kernel.Bind<IMessageBus, MessageBroker>().To<MessageBroker>().InSingletonScope();
        Kernel.Bind<ICancellationAgent>().To<CancellationAgent>().InSingletonScope();
        Kernel.Bind<IReturnAddress>().ToConstant(new ReturnAddress("Tests"));
        Kernel.Bind<IMessageEndPoint>().To<global::ProjectTree.CompositionRoot>().InSingletonScope().Named("ProjectTreeContext");
        // Only this Spy takes events, through CanHandle.
        Kernel.Bind<IMessageEndPoint>().ToConstant(new Spy(Heard, events: true)).Named("Spy");
        // These Spies take the commands meant for the named contexts and are not given events.
        foreach (var context in new[] { "DeviceCommunicationContext", "PluginsBridgeContext", "ExtensionsBridge", "OnlineModeContext", "ConfigurationEditor" })
            Kernel.Bind<IMessageEndPoint>().ToConstant(new Spy(Heard, events: false)).Named(context);
        Bus = Kernel.Get<IMessageBus>();
    }

    public string File => Path.Combine(Folder, "Demo.galtenix");

    public string PathOf(string fileName) => Path.Combine(Folder, fileName);

    /// <summary>Sends the command made with a fresh reply header and waits for the reply.</summary>
    public async Task<T> Ask<T>(Func<ReturnAddressHeader<T>, Message> make)
    {
        // TrySetResult below ignores any reply after the first, and continuations run
        // asynchronously, so the awaiting test does not resume inside the reply channel.
        var reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await Bus.Send(make(new ReturnAddressHeader<T>(new ReturnAddress("Tests").CreateSingleMessageChannel<T>(r =>
        {
            reply.TrySetResult(r);
            return Task.CompletedTask;
        }))));
        return await reply.Task.WaitAsync(Timeout);
    }

    public async Task Create()
    {
        // The project is created at File with ProjectUId and IdeVersion, and a failed create fails
        // the test right away.
        var created = await Ask<CreateNewProjectResult>(h => new CreateNewProjectCommand(h, "demo.zip", "DEMO", File, "Standard", "Tester", ProjectUId, IdeVersion));
        Assert.False(created.IsFailure);
        var tree = await Tree();
        // The root is the only node with no parent, and TaskManager is the only node of that kind;
        // Single throws if either is not unique.
        Root = tree.Nodes.Single(n => n.ParentUId == Guid.Empty).UniqueId;
        TaskManager = tree.Nodes.Single(n => n.Kind == "TaskManager").UniqueId;
    }

    public Task<ProjectTreeResponse> Tree() => Ask<ProjectTreeResponse>(h => new LoadProjectTreeQuery(h));

    public async Task<ProjectTreeNode> Node(Guid uniqueId) => (await Tree()).Nodes.Single(n => n.UniqueId == uniqueId);

    public async Task<bool> AddFails(Guid parent, string targetComponentId, string name = "", Guid uniqueId = default) =>
        (await Ask<AddNewComponentResult>(h => new AddNewComponentCommand(h, uniqueId == default ? Guid.NewGuid() : uniqueId, parent, Guid.Empty, targetComponentId, name))).IsFailure;

    public async Task<Guid> Add(Guid parent, string targetComponentId, string name = "")
    {
        var uniqueId = Guid.NewGuid();
        // Add picks the id itself so it can return it, and if the add fails, the assert message
        // joins the recorded error messages.
        Assert.False(await AddFails(parent, targetComponentId, name, uniqueId), string.Join("; ", Errors.Items.Select(e => e.Message)));
        return uniqueId;
    }

    public async Task<bool> LinkFails(Guid task, params string[] programs) =>
        (await Ask<AddProgramLinksToTaskResult>(h => new AddProgramLinksToTaskCommand(h, task, [.. programs.Select((_, i) => i)], [.. programs]))).IsFailure;

    /// <summary>Program Main linked to task Fast in a new project.</summary>
    public async Task<(Guid Main, Guid Fast)> ProgramLinkedToTask()
    {
        await Create();
        var main = await Add(Root, "program", "Main");
        var fast = await Add(TaskManager, "task", "Fast");
        Assert.False(await LinkFails(fast, "Main"));
        return (main, fast);
    }

    public Task Save() => Ask<SaveProjectResult>(h => new SaveProjectCommand(h));

    /// <summary>The project file's revision and its components' names.</summary>
    public (int Revision, string Names) Saved()
    {
        // The file is read from disk on each call; a new project gives, for example, (1, "Cpu
        // TaskManager").
        using var file = JsonDocument.Parse(System.IO.File.ReadAllText(File));
        return (file.RootElement.GetProperty("Revision").GetInt32(),
            string.Join(" ", file.RootElement.GetProperty("Components").EnumerateArray().Select(c => c.GetProperty("Name").GetString())));
    }

    public Task<ResetResult> Reset() => Ask<ResetResult>(h => new ResetCommand(h));

    /// <summary>
    /// The reply is taken as a plain Message, because a can-add and a can't-add reply are different
    /// types.
    /// </summary>
    public Task<Message> CanAdd(Guid parent, string targetComponentId) =>
        Ask<Message>(h => new CanAddComponentQuery(h, parent, targetComponentId));

    public Task<Message> CanLink(Guid task, int programCount) =>
        Ask<Message>(h => new CanLinkProgramsToTaskQuery(h, task, programCount));

    /// <summary>The outcome of opening the file: opened, failed or version mismatch.</summary>
    public async Task<string> Open(string file, Version ideVersion)
    {
        var result = await Ask<OpenProjectFromFileResult>(h => new OpenProjectFromFileCommand(h, file, ideVersion));
        var outcome = "";
        // Each of the three handlers stores its own word, so the word shows which outcome the
        // result reported; it stays "" if none ran.
        await result.Handle(() => Task.FromResult(outcome = "opened"), () => Task.FromResult(outcome = "failed"),
            () => Task.FromResult(outcome = "version mismatch"));
        return outcome;
    }

    public Task<T> Next<T>(Func<T, bool>? match = null) where T : Message =>
        Until(() => Heard.OfType<T>().FirstOrDefault(m => match?.Invoke(m) ?? true));

    public Task<string> LogLine(Func<string, bool> match) =>
        Until(() => Log.Items.Select(m => m.ToString()).FirstOrDefault(match));

    /// <summary>
    /// Calls the probe every 20 ms and returns its first non-null value. After 60 seconds without
    /// one it throws a TimeoutException that names T.
    /// </summary>
    public static async Task<T> Until<T>(Func<T?> probe)
    {
        var end = DateTime.UtcNow + Timeout;
        while (true)
        {
            if (probe() is { } found)
                return found;
            if (DateTime.UtcNow > end)
                throw new TimeoutException($"Nothing like {typeof(T).Name} came.");
            await Task.Delay(20);
        }
    }

    public void Dispose()
    {
        // An IOException is swallowed, so a file still held open does not fail Dispose, though the
        // folder may then remain.
        try { Directory.Delete(Folder, recursive: true); }
        catch (IOException) { }
    }

    /// <summary>An agent that keeps what it is sent, at once.</summary>
    internal sealed class Recorder<T> : IAgent<T>
    {
        private readonly ConcurrentQueue<T> _items = new();
        /// <summary>
        /// Each read copies the queue, so callers get a snapshot that later sends do not change.
        /// </summary>
        public IReadOnlyList<T> Items => [.. _items];
        public string Name => typeof(T).Name;
        public Task Send(T message) { _items.Enqueue(message); return Task.CompletedTask; }
        public StopWaiting Stop() => new(Task.CompletedTask);
    }

    private sealed class Spy(ConcurrentQueue<Message> heard, bool events) : IMessageEndPoint
    {
        /// <summary>
        /// Every message is recorded, then the commands listed below get a success reply on their
        /// own channel. Any other command gets no reply, so an Ask waiting on it would time out.
        /// </summary>
        public Task Handle(Message message)
        {
            heard.Enqueue(message);
            return message switch
            {
                PluginCommands.ImportTagsCommand c => c.Header.ResultChannel.Send(PluginResults.ImportTagsResult.AsSuccessfully()),
                DeviceCommands.WriteProjectToDeviceCommand c => c.Header.ResultChannel.Send(DeviceResults.WriteProjectToDeviceResult.AsSuccessfully()),
                DeviceCommands.StopDevicePollingCommand c => c.Header.ResultChannel.Send(new DeviceResults.StopDevicePollingResult()),
                OnlineCommands.EnableOnlineModeCommand c => c.Header.ResultChannel.Send(OnlineResults.EnableOnlineModeResult.AsSuccessfully(false)),
                OnlineCommands.ResetCommand c => c.Header.ResultChannel.Send(new OnlineResults.ResetResult(false)),
                PluginCommands.ResetPluginsCommand c => c.Header.ResultChannel.Send(new PluginResults.ResetPluginsResult(false)),
                ExtensionsCommands.ResetExtensionsCommand c => c.Header.ResultChannel.Send(new ExtensionsResults.ResetExtensionsResult(false)),
                AddNewDeviceCommand c => c.Header.ResultChannel.Send(new AddNewDeviceResult { CorrelationId = c.CorrelationId }),
                GetTagMapQuery c => c.Header.ResultChannel.Send(new TagMapResponse { ComponentUId = c.ComponentUId, TagMap = TagMap }),
                _ => Task.CompletedTask
            };
        }

        public bool CanHandle(Event @event) => events;

        /// <summary>
        /// A handler error is rethrown, so it surfaces instead of being lost.
        /// </summary>
        public Task UnhandledError(Exception exception) => throw exception;
    }
}
