/*
 * Creates one LinkProgramToTaskService per call, sharing the error handler, logger and task
 * repository it was built with. Each call takes a new LinkToProgramContext, which carries the task
 * and program names and the header that saga completes.
 */
using System;
using OnlineMode.Application.Domain.Task;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;

namespace OnlineMode.Application.LinkProgramToTaskSaga
{
    public sealed class LinkProgramToTaskServiceFactory : ILinkProgramToTaskServiceFactory
    {
        private IAgent<Exception> _errorHandler;

        private IAgent<LogMessage> _logger;

        private IRepositoryAgent<TaskAggregate> _taskRepository;

        public LinkProgramToTaskServiceFactory(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logger,
            IRepositoryAgent<TaskAggregate> taskRepository)
        {
            _errorHandler = errorHandler;
            _logger = logger;
            _taskRepository = taskRepository;
        }

        public IOrchestrator Create(LinkToProgramContext context)
        {
            return new LinkProgramToTaskService(_errorHandler, _logger, _taskRepository, context);
        }
    }
}
