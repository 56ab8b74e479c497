/*
 * The plug-ins bridge as the main kernel builds it (endpoint "PluginsBridgeContext"): takes the
 * host's error and log agents, the plug-in event handler agent and the kernel the plug-ins are
 * bound in, and passes every endpoint call to its MessageAdapter.
 */
using AgentModel.Contract;
using MessageBus;
using Ninject;
using PluginsBridge.Application.Messages;
using PluginsBridge.Infrastructure.Adapters;

namespace PluginsBridge;

public class CompositionRoot : IMessageEndPoint
{
    private readonly MessageAdapter _messageAdapter;

    public CompositionRoot(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IAgent<IPluginEventHandlerMessage> pluginEventHandler, IKernel kernel)
    {
        _messageAdapter = new MessageAdapter(new PluginsAdapter(new LoadedPlugins(kernel)), pluginEventHandler,
            errorHandler, logAgent);
    }

    public Task Handle(Message command) => _messageAdapter.Handle(command);

    public bool CanHandle(Event @event) => _messageAdapter.CanHandle(@event);

    public Task UnhandledError(Exception exception) => _messageAdapter.UnhandledError(exception);
}
