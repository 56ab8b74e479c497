/*
 * Builds the module's own Ninject kernel from the host's bus, return address, error, log and
 * language-server agents, then forwards every message-endpoint call to the single MessageAdapter
 * resolved from that kernel.
 */
using AgentModel.Contract;
using LanguageServerProxy.Messages;
using MessageBus;
using Ninject;
using OnlineMode.Infrastructure.Adapters;

namespace OnlineMode;

public class CompositionRoot : IMessageEndPoint
{
    private readonly MessageAdapter _messageAdapter;

    public CompositionRoot(
        MessageBroker messageBroker,
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IReturnAddress returnAddress,
        IAgent<ILanguageServerMessage> languageServerProxy)
    {
        // Each instance gets a fresh kernel, so the module's singletons exist once per
        // CompositionRoot.
        var kernel = new StandardKernel(new InjectModule());
        kernel.Bind<IAgent<LogMessage>>().ToConstant(logAgent).InSingletonScope();
        kernel.Bind<IAgent<Exception>>().ToConstant(errorHandler).InSingletonScope();
        kernel.Bind<IMessageBus>().ToConstant(messageBroker).InSingletonScope();
        kernel.Bind<IReturnAddress>().ToConstant(returnAddress).InSingletonScope();
        kernel.Bind<IAgent<ILanguageServerMessage>>().ToConstant(languageServerProxy).InSingletonScope();
        // Resolved only after the host constants are bound, because the adapter's dependency graph
        // needs them.
        _messageAdapter = kernel.Get<MessageAdapter>();
    }

    public Task Handle(Message command)
    {
        return _messageAdapter.Handle(command);
    }

    public bool CanHandle(Event @event)
    {
        return _messageAdapter.CanHandle(@event);
    }

    public Task UnhandledError(Exception exception)
    {
        return _messageAdapter.UnhandledError(exception);
    }
}
