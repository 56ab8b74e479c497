/*
 * Holds the shared session repository, language-server dispatcher, message bus, error handler and
 * log agent, and builds a new AddNewBreakpointService for every request context. Each saga
 * therefore keeps its own session id, returned breakpoints and failure state, and concurrent
 * requests never share them.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using LanguageServerProxy.Messages;
using MessageBus;
using Session = OnlineMode.Application.Domain.Session.Session;

namespace OnlineMode.Application;

internal sealed class AddNewBreakpointServiceFactory : IAddNewBreakpointFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<Session> _sessionRepository;
    private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
    private readonly IMessageBus _messageBus;

    public AddNewBreakpointServiceFactory(
        IRepositoryAgent<Session> sessionRepository,
        IAgent<ILanguageServerMessage> lspDispatcher,
        IMessageBus messageBus,
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent
    )
    {
        _sessionRepository = sessionRepository;
        _lspDispatcher = lspDispatcher;
        _messageBus = messageBus;
        _errorHandler = errorHandler;
        _logAgent = logAgent;
    }

    /// <summary>
    /// The service takes the error handler and log agent first because it hands them to its
    /// Orchestrator base. This order differs from this factory's constructor.
    /// </summary>
    public IOrchestrator Create(AddNewBreakpointContext context) =>
        new AddNewBreakpointService(
            _errorHandler,
            _logAgent,
            _sessionRepository,
            _lspDispatcher,
            _messageBus,
            context
        );
}
