/*
 * Creates one InitializeComponentBreakpointsOrchestrator per call. It passes the error handler,
 * logger, language-server adapter and both repositories stored at construction, together with the
 * caller's context. Because the context carries the session, its breakpoints and the parent to
 * notify, one factory instance can serve any number of sessions.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using LanguageServerProxy.Messages;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;

namespace OnlineMode.Application
{
    internal class InitializeComponentBreakpointsFactory : IInitializeComponentBreakpointsFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IAgent<ILanguageServerMessage> _lspAdapter;
        private readonly IRepositoryAgent<Session> _sessionRepository;
        private readonly IRepositoryAgent<Project> _projectRepository;

        public InitializeComponentBreakpointsFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IAgent<ILanguageServerMessage> lspAdapter,
            IRepositoryAgent<Session> sessionRepository,
            IRepositoryAgent<Project> projectRepository)
        {
            _errorHandler = errorHandler;
            _logAgent = logAgent;
            _lspAdapter = lspAdapter;
            _sessionRepository = sessionRepository;
            _projectRepository = projectRepository;
        }

        /// <summary>
        /// Each call returns a new orchestrator, so per-run state such as the discovered file paths
        /// and the confirmed-breakpoint map is never shared between runs.
        /// </summary>
        public IOrchestrator Create(InitializeBreakpointsContext context) =>
            new InitializeComponentBreakpointsOrchestrator(_errorHandler, _logAgent, context, _lspAdapter, _sessionRepository, _projectRepository);
    }
}
