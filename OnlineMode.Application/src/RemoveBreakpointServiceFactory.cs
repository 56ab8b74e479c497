/*
 * Creates a RemoveBreakpointsService for each removal request, combining the dependencies it holds
 * with that request's breakpoints and header. The service keeps its session id and failure state
 * in fields for one run, so each context gets its own instance instead of sharing one across
 * requests.
 */
namespace OnlineMode.Application;

using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using LanguageServerProxy.Messages;
using Domain.Session;
using MessageBus;

internal sealed class RemoveBreakpointServiceFactory : IRemoveBreakpointsServiceFactory
{
	private readonly IAgent<Exception> _errorHandler;
	private readonly IAgent<LogMessage> _logAgent;
	private readonly IRepositoryAgent<Session> _sessionRepository;
	private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
	private readonly IMessageBus _messageBus;

	public RemoveBreakpointServiceFactory(IRepositoryAgent<Session> sessionRepository, IAgent<ILanguageServerMessage> lspDispatcher, IMessageBus messageBus, IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent)
	{
		_sessionRepository = sessionRepository;
		_lspDispatcher = lspDispatcher;
		_messageBus = messageBus;
		_errorHandler = errorHandler;
		_logAgent = logAgent;
	}
	
	public IOrchestrator Create(RemoveBreakpointsContext context) => new RemoveBreakpointsService(_errorHandler, _logAgent, _sessionRepository, _lspDispatcher, _messageBus, context);
}
