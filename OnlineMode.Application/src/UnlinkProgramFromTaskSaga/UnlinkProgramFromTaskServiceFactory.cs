/*
 * Builds one UnlinkProgramFromTaskService per request. Each service gets the error handler,
 * logger, task repository and domain handlers this factory holds, together with the caller's
 * context.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Task;
using OnlineMode.Application.Messages;

namespace OnlineMode.Application.UnlinkProgramFromTaskSaga
{
    internal sealed class UnlinkProgramFromTaskServiceFactory : IUnlinkProgramFromTaskServiceFactory
    {
        private IAgent<Exception> _errorHandler;
        private IAgent<LogMessage> _logger;
        private IRepositoryAgent<TaskAggregate> _taskRepository;
        private IDomainHandlers _domainHandlers;

        public UnlinkProgramFromTaskServiceFactory(IAgent<Exception> errorHandler, IAgent<LogMessage> logger, 
            IRepositoryAgent<Project> projectRepository, IRepositoryAgent<TaskAggregate> taskRepository,
            IDomainHandlers domainHandlers)
        {
            _errorHandler = errorHandler;
            _logger = logger;
            _taskRepository = taskRepository;
            _domainHandlers = domainHandlers;
        }
        
        /// <summary>
        /// Each call returns a fresh service, so no saga state carries over between unlink
        /// requests.
        /// </summary>
        public IOrchestrator Create(UnlinkProgramFromTaskContext context)
        {
            return new UnlinkProgramFromTaskService(_errorHandler, _logger, context, _taskRepository, _domainHandlers);
        }
    }
}
