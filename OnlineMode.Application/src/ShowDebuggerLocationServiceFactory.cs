/*
 * Builds one ShowDebuggerLocationService per request. Every service gets the same error handler,
 * log agent, session repository, message bus and return address, while the context passed to
 * Create supplies that request's reply channel and completion header.
 */
using System;

using FunctionalProgramming;

using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Implementations.Saga;

using MessageBus;

using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Messages.CommandResults;
using OnlineMode.Application.Domain.Session;

using JalmenexGaltenix.Messages.Commands;

using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;

using Messages = OnlineMode.Application.Messages;


namespace OnlineMode.Application;


internal sealed class ShowDebuggerLocationServiceFactory
  : IShowDebuggerLocationServiceFactory
{
  /// <summary>
  /// The error handler and log agent are never used here. They are only passed on to the
  /// Orchestrator base class of each service.
  /// </summary>
  private readonly IAgent<Exception> _errorHandler;
  private readonly IRepositoryAgent<Session> _sessionRepository;
  private readonly IAgent<LogMessage> _logAgent;
  private readonly IMessageBus _messageBus;
  private readonly IReturnAddress _returnAddress;

  public ShowDebuggerLocationServiceFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<Session> sessionRepository,
    IMessageBus messageBus,
    IReturnAddress returnAddress)
  {
    _errorHandler = errorHandler;
    _logAgent = logAgent;
    _sessionRepository = sessionRepository;
    _messageBus = messageBus;
    _returnAddress = returnAddress;
  }

  /// <summary>
  /// Each call returns a new orchestrator, so the debugging component one request loads is never
  /// shared with another request.
  /// </summary>
  public IOrchestrator Create(ShowDebuggerLocationContext context) =>
    new ShowDebuggerLocationService(
      _errorHandler,
      _logAgent,
      _sessionRepository,
      _messageBus,
      _returnAddress,
      context);
}
