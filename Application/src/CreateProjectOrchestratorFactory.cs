/*
 * Builds CreateProjectOrchestrator instances: the dependencies shared across requests are injected
 * once and held here, and each Create combines them with a per-request CreateProjectContext. Each
 * orchestrator keeps per-run state, such as its unsaved-tab list, loaded version and newly
 * generated project id. A fresh instance is therefore made for every project creation rather than
 * reusing one.
 */
using AgentModel.Contract;
using AgentModel.Messages;
using AgentModel.Implementations.Saga;
using MessageBus;

namespace Application
{
    internal class CreateProjectOrchestratorFactory : ICreateProjectOrchestratorFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logger;
        private readonly IMessageBus _messageBus;
        private readonly IReplyAgent _documentDock;
        private readonly IAgent _unsavedTabsManager;
        private readonly IAgent _projectTreePresenter;
        private readonly IReturnAddress _returnAddress;
        private readonly IResetAllOrchestratorFactory _resetAllOrchestratorFactory;

        public CreateProjectOrchestratorFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logger,
            IMessageBus messageBus,
            [InjectAgent(InjectingAgentType.CustomDocumentDock)] IReplyAgent documentDock,
            [InjectAgent(InjectingAgentType.UnsavedTabsManager)]IAgent unsavedTabsManager,
            [InjectAgent(InjectingAgentType.ProjectTreePresenter)]IAgent projectTreePresenter,
            IReturnAddress returnAddress,
            IResetAllOrchestratorFactory resetAllOrchestratorFactory)
        {
            _errorHandler = errorHandler;
            _logger = logger;
            _messageBus = messageBus;
            _documentDock = documentDock;
            _unsavedTabsManager = unsavedTabsManager;
            _projectTreePresenter = projectTreePresenter;
            _returnAddress = returnAddress;
            _resetAllOrchestratorFactory = resetAllOrchestratorFactory;
        }

        /// <summary>
        /// Returns a new, unstarted orchestrator. Create does not call Start, so the caller must,
        /// as CreateProjectOrchestrator.ResetAll does with its own nested orchestrator.
        /// </summary>
        public IOrchestrator Create(CreateProjectContext context)
        {
            return new CreateProjectOrchestrator(
                _errorHandler,
                _logger,
                _messageBus,
                _documentDock,
                _unsavedTabsManager,
                _projectTreePresenter,
                _returnAddress,
                _resetAllOrchestratorFactory,
                context);
        }
    }
}
