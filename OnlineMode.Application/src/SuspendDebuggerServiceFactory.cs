/*
 * Builds SuspendDebuggerService orchestrators on demand, so each suspend request gets its own
 * instance while all of them share one set of long-lived dependencies. The constructor captures
 * the error and log agents, the project, session and task repositories, the message bus, the
 * return address and the polling-variables orchestrator factory. Create combines these with the
 * per-request context and completion header. The factory keeps no state beyond these references
 * and does not hold on to the orchestrators it returns.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using AgentModel;
using MessageBus;
using OnlineMode.Application.BoundaryObjects;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Task;
using OnlineMode.Application.UpdatePollingVariablesSaga;
namespace OnlineMode.Application
{
    internal class SuspendDebuggerServiceFactory : ISuspendDebuggerServiceFactory
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IAgent<LogMessage> _logAgent;
        private readonly IRepositoryAgent<Project> _projectRepository;
        private readonly IRepositoryAgent<Session> _sessionRepository;
        private readonly IRepositoryAgent<TaskAggregate> _taskRepository;
        private readonly IMessageBus _messageBus;
        private readonly IReturnAddress _returnAddress;
        private readonly IUpdatePollingVariablesOrchestratorFactory _updatePollingVariablesOrchestratorFactory;
        public SuspendDebuggerServiceFactory(IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IRepositoryAgent<Project> projectRepository,
            IRepositoryAgent<Session> sessionRepository,
            IRepositoryAgent<TaskAggregate> taskRepository,
            IMessageBus messageBus,
            IReturnAddress returnAddress,
            IUpdatePollingVariablesOrchestratorFactory updatePollingVariablesOrchestratorFactory)
        {
            _errorHandler = errorHandler;
            _logAgent = logAgent;
            _projectRepository = projectRepository;
            _sessionRepository = sessionRepository;
            _taskRepository = taskRepository;
            _messageBus = messageBus;
            _returnAddress = returnAddress;
            _updatePollingVariablesOrchestratorFactory = updatePollingVariablesOrchestratorFactory;
        }
        public IOrchestrator Create(SuspendDebuggerContext context,
            CompletionHeader header)
        {
            // Each call returns a fresh service. The task repository is passed ahead of the
            // session repository, unlike the field order here, so keep the arguments aligned with
            // the service constructor when either side changes.
            return new SuspendDebuggerService(_errorHandler,
                _logAgent,
                context,
                _projectRepository,
                _taskRepository,
                _sessionRepository,
                _messageBus,
                _returnAddress,
                _updatePollingVariablesOrchestratorFactory,
                header);
        }
    }
}
