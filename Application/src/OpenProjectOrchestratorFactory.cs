/*
 * Receives the long-lived dependencies once and builds a new OpenProjectOrchestrator for each open
 * request. Each run therefore gets its own context and its own _galtenixIdeVersion and _unsavedTabs,
 * never shared with another run. The two plain IAgent dependencies are told apart only by their
 * InjectAgent attributes. They are passed to the orchestrator in the same positions they arrive in
 * here, so swapping them would hand the tabs work to the project tree presenter and the reverse.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;

namespace Application;

internal class OpenProjectOrchestratorFactory : IOpenProjectOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IReplyAgent _documentDock;
    private readonly IAgent _unsavedTabsManager;
    private readonly IAgent _projectTreePresenter;
    private readonly IReturnAddress _returnAddress;
    private readonly IResetAllOrchestratorFactory _resetAllOrchestratorFactory;

    public OpenProjectOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReplyAgent documentDock,
        [InjectAgent(InjectingAgentType.UnsavedTabsManager)] IAgent unsavedTabsManager,
        [InjectAgent(InjectingAgentType.ProjectTreePresenter)] IAgent projectTreePresenter,
        IReturnAddress returnAddress,
        IResetAllOrchestratorFactory resetAllOrchestratorFactory)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;
        _documentDock = documentDock;
        _unsavedTabsManager = unsavedTabsManager;
        _projectTreePresenter = projectTreePresenter;
        _returnAddress = returnAddress;
        _resetAllOrchestratorFactory = resetAllOrchestratorFactory;
    }

    /// <summary>
    /// Returns the orchestrator without starting it; the caller starts it, as ResetAll does with
    /// the orchestrator its own factory creates.
    /// </summary>
    public IOrchestrator Create(OpenProjectContext context)
    {
        return new OpenProjectOrchestrator(
            _errorHandler,
            _logAgent,
            _messageBus,
            _documentDock,
            _unsavedTabsManager,
            _projectTreePresenter,
            _returnAddress,
            _resetAllOrchestratorFactory,
            context);
    }
}
