/*
 * Creates a new AddNewComponentOrchestrator for every call, combining the injected error handler,
 * logger, message bus and return address with the caller's context.
 */
using System;
using AgentModel.Contract;
using MessageBus;

namespace Application.AddNewComponentSaga;

internal sealed class AddNewComponentOrchestratorFactory (
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logger,
    IMessageBus messageBus,
    IReturnAddress returnAddress
) : IAddNewComponentOrchestratorFactory
{
    public AgentModel.Implementations.Saga.IOrchestrator Create(AddNewComponentContext context) =>
        new AddNewComponentOrchestrator(errorHandler, logger, messageBus, returnAddress, context);
}
