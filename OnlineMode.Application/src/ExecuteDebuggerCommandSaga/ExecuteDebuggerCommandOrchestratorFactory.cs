/*
 * Builds a new ExecuteDebuggerCommandOrchestrator for each call, passing in the shared agents,
 * repositories, message bus and polling-variables factory that it holds. Only the CompletionHeader
 * changes from one call to the next. A new instance is needed every time because the orchestrator
 * keeps per-command state in its fields. The factory itself only stores references and keeps no
 * state of its own.
 */
using System;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using LanguageServerProxy.Messages;
using MessageBus;
using OnlineMode.Application.UpdatePollingVariablesSaga;

namespace OnlineMode.Application.ExecuteDebuggerCommandSaga;

internal sealed class ExecuteDebuggerCommandOrchestratorFactory : IExecuteDebuggerCommandOrchestratorFactory
{
    private readonly IUpdatePollingVariablesOrchestratorFactory _updatePollingVariablesOrchestratorFactory;
    private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
    private readonly IRepositoryAgent<Domain.Session.Session> _sessionRepository;
    private readonly IRepositoryAgent<Domain.Project.Project> _projectRepository;
    private readonly IAgent<Exception> _errorHandler;
    private readonly IReturnAddress _returnAddress;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageBus _messageBus;

    public ExecuteDebuggerCommandOrchestratorFactory(
        IAgent<ILanguageServerMessage> lspDispatcher,
        IRepositoryAgent<Domain.Session.Session> sessionRepository,
        IRepositoryAgent<Domain.Project.Project> projectRepository,
        IAgent<Exception> errorHandler,
        IReturnAddress returnAddress,
        IAgent<LogMessage> logAgent,
        IMessageBus messageBus,
        IUpdatePollingVariablesOrchestratorFactory updatePollingVariablesOrchestratorFactory)
    {
        _updatePollingVariablesOrchestratorFactory = updatePollingVariablesOrchestratorFactory;
        _lspDispatcher = lspDispatcher;
        _sessionRepository = sessionRepository;
        _projectRepository = projectRepository;
        _errorHandler = errorHandler;
        _returnAddress = returnAddress;
        _logAgent = logAgent;
        _messageBus = messageBus;
    }

    /// <summary>
    /// Arguments follow the orchestrator's constructor order, with header between messageBus and
    /// the polling factory. The returned orchestrator has no steps until one of its Configure
    /// commands is handled.
    /// </summary>
    public IOrchestrator Create(CompletionHeader header) =>
        new ExecuteDebuggerCommandOrchestrator(
            _errorHandler,
            _logAgent,
            _lspDispatcher,
            _sessionRepository,
            _projectRepository,
            _returnAddress,
            _messageBus,
            header,
            _updatePollingVariablesOrchestratorFactory);
}
