/*
 * Builds UpdatePollingVariablesOrchestrator instances, one per UpdatePollingVariablesContext, from
 * collaborators injected once: the error and log agents, the language-server and polling-variable
 * dispatchers, the session and project repositories, domain handlers, the message bus and a return
 * address. The factory keeps no per-call state. Every orchestrator it creates therefore shares the
 * same collaborators and differs only in its context.
 */
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Messages;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using LanguageServerProxy.Messages;
using MessageBus;

namespace OnlineMode.Application.UpdatePollingVariablesSaga;

internal sealed class UpdatePollingVariablesOrchestratorFactory : IUpdatePollingVariablesOrchestratorFactory
{
    /// <summary>
    /// Held for the factory's lifetime and handed unchanged to every orchestrator it creates.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
    private readonly IAgent<IPollingVariableDispatcherMessage> _pollingVariableDispatcher;
    private readonly IRepositoryAgent<Session> _sessionRepository;
    private readonly IRepositoryAgent<Project> _projectRepository;
    private readonly IDomainHandlers _domainHandlers;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;

    public UpdatePollingVariablesOrchestratorFactory(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent,
        IAgent<ILanguageServerMessage> lspDispatcher, IRepositoryAgent<Session> sessionRepository,
        IRepositoryAgent<Project> projectRepository, IDomainHandlers domainHandlers, IMessageBus messageBus, 
        IReturnAddress returnAddress, IAgent<IPollingVariableDispatcherMessage> pollingVariableDispatcher)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _lspDispatcher = lspDispatcher;
        _pollingVariableDispatcher = pollingVariableDispatcher;
        _sessionRepository = sessionRepository;
        _projectRepository = projectRepository;
        _domainHandlers = domainHandlers;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
    }

    /// <summary>
    /// Returns a new orchestrator on each call. The argument order follows the orchestrator's
    /// constructor, not this factory's constructor, so any reordering must keep the types lined up.
    /// </summary>
    public IOrchestrator Create(UpdatePollingVariablesContext context)
    {
        return new UpdatePollingVariablesOrchestrator(_errorHandler, _logAgent, _lspDispatcher, _domainHandlers,
            _messageBus, _sessionRepository,_projectRepository, _pollingVariableDispatcher, context, _returnAddress);
    }
}
