/*
 * Creates a new RemoveAllBreakpointsService on each request, using the error handler, log agent,
 * message bus and return address held since construction. Create takes no arguments because the
 * saga needs no per-call context.
 */
using AgentModel.Contract;
using MessageBus;
using System;
using AgentModel.Implementations.Saga;

namespace Application.RemoveBreakpointsSaga;

internal sealed class RemoveAllBreakpointsServiceFactory : IRemoveAllBreakpointsServiceFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;

    public RemoveAllBreakpointsServiceFactory(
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

    public IOrchestrator Create()
    {
        return new RemoveAllBreakpointsService(_errorHandler, _logAgent, _messageBus, _returnAddress);
    }
}
