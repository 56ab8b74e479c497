/*
 * Builds a Ninject kernel from InjectModule plus the singletons the host supplies: the message
 * broker as the bus, the error handler, the log agent, the return address and the language-server
 * proxy. It then resolves one MessageAdapter, and every endpoint call is forwarded to that
 * adapter.
 */
namespace DeviceCommunication;

using AgentModel.Contract;
using LanguageServerProxy.Messages;
using MessageBus;
using Ninject;

public class CompositionRoot : IMessageEndPoint
{
    private readonly MessageAdapter _messageAdapter;

    public CompositionRoot(
        MessageBroker messageBroker,
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IReturnAddress returnAddress,
        IAgent<ILanguageServerMessage> languageServerProxy
    )
    {
        var kernel = new StandardKernel(new InjectModule());

        // Host-owned objects are bound as constants, so every service the kernel builds shares the
        // host's instance.
        kernel.Bind<IMessageBus>().ToConstant(messageBroker).InSingletonScope();

        kernel.Bind<IAgent<Exception>>().ToConstant(errorHandler).InSingletonScope();
        kernel.Bind<IAgent<LogMessage>>().ToConstant(logAgent).InSingletonScope();
        kernel.Bind<IReturnAddress>().ToConstant(returnAddress).InSingletonScope();
        kernel.Bind<IAgent<ILanguageServerMessage>>().ToConstant(languageServerProxy).InSingletonScope();

        // Resolution happens only after all bindings exist, so the adapter's dependency graph can
        // be built. The kernel itself is not kept.
        _messageAdapter = kernel.Get<MessageAdapter>();
    }

    public Task Handle(Message command) => _messageAdapter.Handle(command);

    public bool CanHandle(Event @event) => _messageAdapter.CanHandle(@event);

    public Task UnhandledError(Exception exception) => _messageAdapter.UnhandledError(exception);
}
