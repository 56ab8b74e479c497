/*
 * The extensions bridge as the main kernel builds it (endpoint "ExtensionsBridge"): it loads
 * nothing itself (the program's module loads ExtensionPlugins/); it puts the loaded extension
 * plug-ins that are bus endpoints on the bus under their names, then passes every endpoint call
 * to its MessageAdapter.
 */
using AgentModel.Contract;
using MessageBus;
using Ninject;

namespace ExtensionsBridge;

public class CompositionRoot : IMessageEndPoint
{
    private readonly MessageAdapter _messageAdapter;

    public CompositionRoot(IMessageBus messageBus, IReturnAddress returnAddress, IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent, IKernel kernel)
    {
        _messageAdapter = new MessageAdapter(messageBus, returnAddress, errorHandler, logAgent,
            ExtensionEndPoints.Register(kernel));
    }

    public Task Handle(Message command) => _messageAdapter.Handle(command);

    public bool CanHandle(Event @event) => _messageAdapter.CanHandle(@event);

    public Task UnhandledError(Exception exception) => _messageAdapter.UnhandledError(exception);
}
