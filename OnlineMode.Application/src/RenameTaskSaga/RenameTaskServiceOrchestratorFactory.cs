/*
 * Creates a new RenameTaskService for each RenameTaskContext, reusing the error handler, logger
 * and task repository supplied once at construction.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using OnlineMode.Application.Domain.Task;

namespace OnlineMode.Application.RenameTaskSaga;

internal sealed class RenameTaskServiceOrchestratorFactory : IRenameTaskServiceOrchestratorFactory
{
    private IAgent<Exception> _errorHandler;
    private IAgent<LogMessage> _logger;
    private IRepositoryAgent<TaskAggregate> _taskRepository;

    public RenameTaskServiceOrchestratorFactory(IAgent<Exception> errorHandler, IAgent<LogMessage> logger,
        IRepositoryAgent<TaskAggregate> taskRepository)
    {
        _errorHandler = errorHandler;
        _logger = logger;
        _taskRepository = taskRepository;
    }

    /// <summary>
    /// Created services share only these injected collaborators, never a context.
    /// </summary>
    public IOrchestrator Create(RenameTaskContext context)
    {
        return new RenameTaskService(_errorHandler, _logger, _taskRepository, context);
    }
}
