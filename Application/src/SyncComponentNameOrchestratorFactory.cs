/*
 * Keeps the shared dependencies for SyncComponentNameOrchestrator, including the custom document
 * dock chosen by its inject attribute, and combines them with a per-rename context. Each Create
 * call builds a new orchestrator, so every rename runs its own saga with its own completion
 * header.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using Ninject;
using MessageBus;

namespace Application;

internal class SyncComponentNameOrchestratorFactory : ISyncComponentNameOrchestratorFactory
{
    IAgent<Exception> _errorHandler;
    IAgent<LogMessage> _logAgent;
    MessageBus.IMessageBus _messageBus;
    IReturnAddress _returnAddress;
    IAgent _documentDock;

    public SyncComponentNameOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        MessageBus.IMessageBus messageBus,
        IReturnAddress returnAddress,
        [InjectAgentAttribute(InjectingAgentType.CustomDocumentDock)]
        IAgent documentDock)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _documentDock = documentDock;
    }

    public IOrchestrator Create(SyncComponentNameContext context)
    {
        return new SyncComponentNameOrchestrator(_errorHandler, _logAgent, _messageBus, _returnAddress, _documentDock, context);
    }
}
