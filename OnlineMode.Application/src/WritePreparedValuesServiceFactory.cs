/*
 * Builds WritePreparedValuesService instances from a fixed set of agents, the message bus and the
 * domain handler registry, and supplies a new per-call context each time.
 */
using System;
using AgentModel.Contract;
using LanguageServerProxy.Messages;
using AgentModel;
using AgentModel.Implementations.Saga;
using MessageBus;
using OnlineMode.Application.Domain.Session;

namespace OnlineMode.Application;

internal sealed class WritePreparedValuesServiceFactory : IWritePreparedValuesServiceFactory
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IRepositoryAgent<Session> _sessionRepository;
    private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
    private readonly IMessageBus _messageBus;
    /// <summary>
    /// Passed through to each service, which registers its transactional domain-event handlers on
    /// it.
    /// </summary>
    private readonly IDomainHandlers _domainHandlers;

    public WritePreparedValuesServiceFactory(IAgent<Exception> errorHandler,
                                             IAgent<LogMessage> logAgent,
                                             IRepositoryAgent<Session> sessionRepository,
                                             IAgent<ILanguageServerMessage> lspDispatcher,
                                             IMessageBus messageBus,
                                             IDomainHandlers domainHandlers)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _sessionRepository = sessionRepository;
        _lspDispatcher = lspDispatcher;
        _messageBus = messageBus;
        _domainHandlers = domainHandlers;
    }

    /// <summary>
    /// Each call returns a fresh service, so the written-variables state of one write never leaks
    /// into another, while all services share the injected dependencies.
    /// </summary>
    public IOrchestrator Create(WritePreparedValuesContext context) =>
        new WritePreparedValuesService(_errorHandler, _logAgent, _sessionRepository, _lspDispatcher, _messageBus, _domainHandlers, context);
}
