/*
 * D1 through the plug-ins bridge as the program joins it: PluginsBridge.CompositionRoot bound in a
 * kernel as the endpoint "PluginsBridgeContext" beside the MessageBroker, the shell's plug-in event
 * handler (the plug-ins' IEventHandler, which hands their events to the bus through the bridge's
 * translation) and two plug-ins bound as PluginCompositionRoot, each with a document factory of its
 * own URN and a consumer that records what it is handed; a spy endpoint hears the bus events. The
 * job: an editor event becomes the bus event stamped with the project's id, and a device event
 * reaches the plug-ins. Then the rules: a command goes only to the plug-in of its URN, an unknown
 * URN or a failing plug-in is answered with a failure, the reset reaches every plug-in and clears
 * the project id, and an editor event with no bus form is logged.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using AgentModel.Contract;
using Avalonia.Controls.Templates;
using DeviceCommunication.Messages.Events;
using EditorModule.MessageSystem;
using JalmenexGaltenix.Infrastructure.Adapters;
using JalmenexGaltenix.Messages.Events;
using MessageBus;
using Ninject;
using PluginsBridge.Application.Messages;
using PluginsBridge.Messages.CommandResults;
using PluginsBridge.Messages.Commands;
using UniformResourceName;
using BusEvent = MessageBus.Event;
using EditorEvents = EditorModule.Messages.Events;
using EditorCommands = EditorModule.Messages.Commands;

namespace Galtenix.Tests.Plugins;

public sealed class PluginsBridgeTests
{
    private readonly Headless.Recorder<Exception> _errors = new();
    private readonly Headless.Recorder<LogMessage> _log = new();
    private readonly ConcurrentQueue<Message> _heard = new();
    private readonly Plugin _first = new(Urn.FromNss("first.plugin"));
    private readonly Plugin _second = new(Urn.FromNss("second.plugin"));
    private readonly IMessageBus _bus;
    private readonly IEventHandler _editorEvents;

    public PluginsBridgeTests()
    {
        var kernel = new StandardKernel();
        kernel.Bind<IAgent<Exception>>().ToConstant(_errors);
        kernel.Bind<IAgent<LogMessage>>().ToConstant(_log);
        kernel.Bind<IMessageBus, MessageBroker>().To<MessageBroker>().InSingletonScope();
        kernel.Bind<IEventHandler, IAgent<IPluginEventHandlerMessage>>().To<PluginEventHandler>().InSingletonScope();
        kernel.Bind<IMessageEndPoint>().To<PluginsBridge.CompositionRoot>().InSingletonScope().Named("PluginsBridgeContext");
        kernel.Bind<IMessageEndPoint>().ToConstant(new Spy(_heard)).Named("Spy");
        kernel.Bind<PluginCompositionRoot>().ToConstant(_first);
        kernel.Bind<PluginCompositionRoot>().ToConstant(_second);
        _bus = kernel.Get<IMessageBus>();
        _editorEvents = kernel.Get<IEventHandler>();
    }

    [Fact]
    public async Task EditorEvent_BecomesTheBusEventOfTheProject_AndADeviceEventReachesThePlugins()
    {
        var project = Guid.NewGuid();
        var component = Guid.NewGuid();
        await _bus.Send(new ProjectCreationStartedEvent([], "demo.galtenix", project));

        await _editorEvents.Handle(new EditorEvents.ComponentErrorDetectedEvent { ComponentUId = component });
        var detected = await Next<PluginsBridge.Messages.Events.ComponentErrorDetectedEvent>();
        Assert.Equal((component, project), (detected.ComponentUId, detected.ProjectId));

        await _bus.Send(new DeviceConnectedEvent("PLC", "1.0", "Model", "Mod", true, "127.0.0.1", "8080", "admin", "secret", false));
        Assert.Equal("PLC", Assert.IsType<EditorEvents.DeviceConnectedEvent>(Assert.Single(_first.Handed)).DeviceName);
        Assert.Single(_second.Handed);
        Assert.Empty(_errors.Items);
    }

    [Fact]
    public async Task Command_GoesOnlyToThePluginOfItsUrn_AndFailsForAnUnknownUrnOrAFailingPlugin()
    {
        Assert.True(await ShowDebuggerLocation(_second.Urn));
        Assert.IsType<EditorCommands.OnlineMode.ShowDebuggerLocationCommand>(Assert.Single(_second.Handed));
        Assert.Empty(_first.Handed);

        Assert.False(await ShowDebuggerLocation(Urn.FromNss("missing.plugin")));
        _first.Fails = true;
        Assert.False(await ShowDebuggerLocation(_first.Urn));
        Assert.Equal(2, _log.Items.Count(m => m is LogError));
    }

    [Fact]
    public async Task Reset_ReachesEveryPlugin_AndLaterEditorEventsCarryNoProject()
    {
        await _bus.Send(new ProjectCreationStartedEvent([], "demo.galtenix", Guid.NewGuid()));

        Assert.False((await Ask<ResetPluginsResult>(channel => new ResetPluginsCommand(channel))).IsFailure);
        Assert.IsType<EditorCommands.ResetCommand>(Assert.Single(_first.Handed));
        Assert.IsType<EditorCommands.ResetCommand>(Assert.Single(_second.Handed));

        await _editorEvents.Handle(new EditorEvents.ComponentErrorFixedEvent { ComponentUId = Guid.NewGuid() });
        Assert.Equal(Guid.Empty, (await Next<PluginsBridge.Messages.Events.ComponentErrorFixedEvent>()).ProjectId);
    }

    [Fact]
    public async Task EditorEvent_WithNoBusForm_IsLogged_AndNotSent()
    {
        await _editorEvents.Handle(new EditorEvents.DeviceConnectedEvent());

        await Headless.Until(() => _log.Items.Any(m => m.ToString().Contains("has no bus message")), () => "the log line");
        Assert.Empty(_heard);
    }

    private async Task<bool> ShowDebuggerLocation(Urn urn)
    {
        var result = await Ask<ShowDebuggerLocationResult>(channel => new ShowDebuggerLocationCommand(channel) { PluginUrn = urn });
        var succeeded = false;
        await result.Handle(() => Task.FromResult(succeeded = true), () => Task.CompletedTask);
        return succeeded;
    }

    private async Task<T> Ask<T>(Func<IMessageChannel<T>, Message> make)
    {
        var reply = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        await _bus.Send(make(new ReturnAddress("Tests").CreateSingleMessageChannel<T>(r =>
        {
            reply.TrySetResult(r);
            return Task.CompletedTask;
        })));
        return await reply.Task.WaitAsync(Headless.Timeout);
    }

    private async Task<T> Next<T>() where T : Message
    {
        await Headless.Until(() => _heard.OfType<T>().Any(), () => typeof(T).Name);
        return _heard.OfType<T>().First();
    }

    /// <summary>A plug-in as the bridge sees it: one document URN, one consumer that records (or fails).</summary>
    private sealed class Plugin(Urn urn) : PluginCompositionRoot, IDocumentFactoryV2, IMessageConsumer
    {
        private readonly ConcurrentQueue<object> _handed = new();
        public Urn Urn => urn;
        public bool Fails { get; set; }
        public IReadOnlyList<object> Handed => [.. _handed];
        public Urn DocumentUrn => urn;
        public override IDataTemplate ViewLocator => null!;
        public override IEnumerable<IMessageConsumer> GetMessageConsumersV2() => [this];
        public override IEnumerable<IDocumentFactoryV2> GetDocumentFactoryV2() => [this];
        public Task<TabDocument> CreateDocument(Guid componentUId) => throw new NotSupportedException();

        public Task Handle(object message)
        {
            _handed.Enqueue(message);
            return Fails ? Task.FromException(new InvalidOperationException("the plug-in failed")) : Task.CompletedTask;
        }
    }

    /// <summary>Every other context: hears the bus events.</summary>
    private sealed class Spy(ConcurrentQueue<Message> heard) : IMessageEndPoint
    {
        public Task Handle(Message message) { heard.Enqueue(message); return Task.CompletedTask; }
        public bool CanHandle(BusEvent @event) => true;
        public Task UnhandledError(Exception exception) => Task.FromException(exception);
    }
}
