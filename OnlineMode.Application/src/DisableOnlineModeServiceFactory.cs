/*
 * Builds disable-online-mode services on demand. The constructor captures the shared agents, bus,
 * repositories and language-server adapter once in a delegate. Each Create call then supplies only
 * the per-request result channel and completion header, and gets a new DisableOnlineModeService
 * typed as an IOrchestrator.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using LanguageServerProxy.Messages;
using MessageBus;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Messages;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Application
{
    internal sealed class DisableOnlineModeServiceFactory : IDisableOnlineModeServiceFactory
    {
        /// <summary>
        /// Holds the captured dependencies; invoking it with a channel and header builds one fresh
        /// service instance.
        /// </summary>
        private readonly Func<IMessageChannel<DisableOnlineModeResult>, CompletionHeader,
            DisableOnlineModeService> _create;

        public DisableOnlineModeServiceFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            IReturnAddress returnAddress,
            IAgent<IPollingVariableDispatcherMessage> pollingVariableDispatcher,
            IRepositoryAgent<Session> sessionRepository,
            IDomainHandlers domainHandlers,
            IAgent<ILanguageServerMessage> lspAdapter)
        {
            _create = (channel, header) => new DisableOnlineModeService(
                errorHandler,
                logAgent,
                messageBus,
                channel,
                returnAddress,
                pollingVariableDispatcher,
                sessionRepository,
                domainHandlers,
                lspAdapter,
                header);
        }

        /// <summary>
        /// Nothing is cached, so two calls with the same channel still build two separate services.
        /// </summary>
        public IOrchestrator Create(IMessageChannel<DisableOnlineModeResult> returnChannel, CompletionHeader header) =>
            _create(returnChannel, header);
    }
}
