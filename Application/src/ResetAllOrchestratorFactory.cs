/*
 * Builds a fresh ResetAllOrchestrator for each reset. It passes on the error handler, log agent,
 * message bus, document dock, project tree presenter and return address it received once at
 * construction, and adds only the per-call ResetAllContext.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using Ninject;
using MessageBus;

namespace Application;

internal class ResetAllOrchestratorFactory : IResetAllOrchestratorFactory
{
    IAgent<Exception> _errorHandler;
    IAgent<LogMessage> _logAgent;
    MessageBus.IMessageBus _messageBus;
    IReplyAgent _documentDock;
    IAgent _projectTreePresenter;
    IReturnAddress _returnAddress;

    public ResetAllOrchestratorFactory(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        MessageBus.IMessageBus messageBus,
        IReplyAgent documentDock,
        [InjectAgentAttribute(InjectingAgentType.ProjectTreePresenter)]
        IAgent projectTreePresenter,
        IReturnAddress returnAddress)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _messageBus = messageBus;
        _documentDock = documentDock;
        _projectTreePresenter = projectTreePresenter;
        _returnAddress = returnAddress;
    }

    /// <summary>
    /// Each call returns a new orchestrator, so two resets never share a context or an orchestrator
    /// instance.
    /// </summary>
    public IOrchestrator Create(ResetAllContext context)
    {
        return new ResetAllOrchestrator(_errorHandler, _logAgent, _messageBus, _documentDock, _projectTreePresenter, _returnAddress, context);
    }
}
