/*
 * Builds enable-online-mode services per request. The constructor captures every shared dependency
 * in one delegate, including both repositories and the breakpoint-initialization factory. Create
 * then adds the result channel, project UId, project revision and completion header, and returns a
 * new EnableOnlineModeService as an IOrchestrator. The project identity is therefore fixed for
 * each service, while the dependencies are shared by every service this factory makes.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using LanguageServerProxy.Messages;
using MessageBus;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Messages;
using OnlineMode.Messages.CommandResults;

namespace OnlineMode.Application
{
    internal sealed class EnableOnlineModeServiceFactory : IEnableOnlineModeServiceFactory
    {
        /// <summary>
        /// The parameter order here is channel, project UId, revision, header.
        /// </summary>
        private readonly Func<IMessageChannel<EnableOnlineModeResult>, Guid, string,
            CompletionHeader, EnableOnlineModeService> _create;

        public EnableOnlineModeServiceFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            IReturnAddress returnAddress,
            IAgent<ILanguageServerMessage> lspAdapter,
            IAgent<IPollingVariableDispatcherMessage> pollingVariableDispatcher,
            IRepositoryAgent<Session> sessionRepository,
            IDomainHandlers domainHandlers,
            IInitializeComponentBreakpointsFactory componentBreakpointsFactory,
            IRepositoryAgent<Project> projectRepository)
        {
            // The lambda reorders its arguments into the constructor's own order, so a change to
            // EnableOnlineModeService's signature has to be mirrored here.
            _create = (channel, projectUId, projectRevision, header) =>
                new EnableOnlineModeService(
                    errorHandler,
                    logAgent,
                    channel,
                    projectUId,
                    projectRevision,
                    messageBus,
                    returnAddress,
                    lspAdapter,
                    pollingVariableDispatcher,
                    sessionRepository,
                    domainHandlers,
                    header,
                    componentBreakpointsFactory,
                    projectRepository);
        }

        public IOrchestrator Create(IMessageChannel<EnableOnlineModeResult> returnChannel, Guid projectUid, string projectRevision, CompletionHeader header) =>
            _create(returnChannel, projectUid, projectRevision, header);
    }
}
