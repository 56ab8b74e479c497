/*
 * Creates a RenameProjectComponentService per request. Each service gets the error handler, logger
 * and project repository this factory received once at construction, together with the caller's
 * context.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using OnlineMode.Application.Domain.Project;

namespace OnlineMode.Application.RenameProjectComponent
{
    internal sealed class RenameProjectComponentServiceFactory : IRenameProjectComponentServiceFactory
    {
        private IAgent<Exception> _errorHandler;
        private IAgent<LogMessage> _logger;
        private IRepositoryAgent<Project> _projectRepository;

        public RenameProjectComponentServiceFactory(IAgent<Exception> errorHandler, IAgent<LogMessage> logger,
            IRepositoryAgent<Project> projectRepository)
        {
            _errorHandler = errorHandler;
            _logger = logger;
            _projectRepository = projectRepository;
        }

        /// <summary>
        /// Each request gets its own service, so contexts never mix between requests.
        /// </summary>
        public IOrchestrator Create(RenameProjectComponentContext context)
        {
            return new RenameProjectComponentService(_errorHandler, _logger, _projectRepository, context);
        }
    }
}
