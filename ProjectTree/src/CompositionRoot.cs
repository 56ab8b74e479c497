/*
 * Builds a Ninject kernel from InjectModule and adds the host's log, error, bus, cancellation and
 * return-address objects to it as constants. It then resolves one MessageAdapter from the kernel
 * and forwards every message-endpoint call to that adapter.
 */
using Ninject;
using System;
using System.Threading.Tasks;
using MessageBus;
using ProjectTree.Infrastructure.Adapters;
using AgentModel.Contract;
using AgentModel.Implementations;

namespace ProjectTree
{
    public class CompositionRoot : IMessageEndPoint
    {
        private readonly MessageAdapter _messageAdapter;

        public CompositionRoot(MessageBroker messageBroker,
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            ICancellationAgent cancellationAgent,
            IReturnAddress returnAddress)
        {
            // The five ToConstant bindings must be added before the Get below, because the
            // adapter's dependency graph resolves against them. The kernel itself is a local and
            // is not kept after construction.
            var kernel = new StandardKernel(new InjectModule());
            kernel.Bind<IAgent<LogMessage>>().ToConstant(logAgent).InSingletonScope();
            kernel.Bind<IAgent<Exception>>().ToConstant(errorHandler).InSingletonScope();
            kernel.Bind<IMessageBus>().ToConstant(messageBroker).InSingletonScope();
            kernel.Bind<ICancellationAgent>().ToConstant(cancellationAgent).InSingletonScope();
            kernel.Bind<IReturnAddress>().ToConstant(returnAddress).InSingletonScope();

            _messageAdapter = kernel.Get<MessageAdapter>();
        }

        public Task Handle(Message command) => _messageAdapter.Handle(command);

        public bool CanHandle(Event @event) => _messageAdapter.CanHandle(@event);

        public Task UnhandledError(Exception exception) => _messageAdapter.UnhandledError(exception);
    }
}
