/*
 * Holds four shared dependencies and builds a fresh RenameComponentOrchestrator for each rename
 * request from the given context.
 */
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using MessageBus;

namespace Application;

internal class RenameComponentOrchestratorFactory : IRenameComponentOrchestratorFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;

    public RenameComponentOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IReturnAddress returnAddress)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
    }
    
    /// <summary>
    /// Create does not start the orchestrator; the caller must start it.
    /// </summary>
    public IOrchestrator Create(RenameComponentContext context)
    {
        return new RenameComponentOrchestrator(
            _errorHandler,
            _logAgent,
            _messageBus, 
            _returnAddress, 
            context);
    }
}
