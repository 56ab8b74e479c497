/*
 * Removes a set of breakpoints as a saga of three ordered steps: load the session id, remove them
 * on the device through the language server, then remove them from the stored session. Each step
 * either continues the saga or fails it. Fields record the session id and why it failed, so that
 * failure handling can raise either a language server failure event or report the stored
 * exception. The context's completion header is completed whether the saga succeeds or fails.
 */
using PluginsBridge.Messages;

namespace OnlineMode.Application;

using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using Domain.Session.Commands;
using Domain.Session;
using FunctionalProgramming;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using LanguageServerProxy.Messages.OnlineMode;
using Messages.SessionRepository;
using MessageBus;
using OnlineMode.Messages.Events;
using Properties;
using Breakpoint = PluginsBridge.Messages.Breakpoint;

/// <summary>
/// Per-request data: the breakpoints to remove and the header to complete when the saga ends.
/// </summary>
public readonly struct RemoveBreakpointsContext(ImmutableArray<Breakpoint> breakpoints, CompletionHeader header)
{
    public ImmutableArray<Breakpoint> Breakpoints { get; } = breakpoints;

    public CompletionHeader Header { get; } = header;
}

internal sealed class RemoveBreakpointsService : Orchestrator
{
	private readonly IRepositoryAgent<Session> _sessionRepository;
	private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
	private readonly IMessageBus _messageBus;
	private readonly IAgent<Exception> _errorHandler;
	private readonly RemoveBreakpointsContext _context;
	/// <summary>
	/// Set by LoadSessionId; RemoveFromDevice unwraps it, so it relies on that step having
	/// succeeded first.
	/// </summary>
	private Option<int> _sessionId;
	/// <summary>
	/// Set to an InvalidOperationException when the session id is missing or the session update
	/// fails.
	/// </summary>
	private Option<Exception> _failedReason;
	/// <summary>
	/// When true, OnSagaFailed reports a language server failure instead of _failedReason.
	/// </summary>
	private bool _removeFromDeviceFailed;

	public RemoveBreakpointsService(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IRepositoryAgent<Session> sessionRepository, IAgent<ILanguageServerMessage> lspDispatcher, IMessageBus messageBus, RemoveBreakpointsContext context) : base(errorHandler, logAgent)
	{
		_errorHandler = errorHandler;
		_sessionRepository = sessionRepository;
		_lspDispatcher = lspDispatcher;
		_messageBus = messageBus;
		_context = context;
		
		// Registration order is execution order, and the device call needs the session id loaded
		// first. No second callback is given for the pivoting step.
		AddReadOnlyStep("LoadSessionId", LoadSessionId);
		AddPivotingStep("RemoveFromDevice", RemoveFromDevice, null);
		AddRepeatableStep("RemoveFromSession", RemoveFromSession);
	}

	private Task LoadSessionId() =>
		_sessionRepository.Ask<Option<int>>(new LoadSessionId())
			.Match(sessionId =>
				Task.FromResult<Option<int>>(_sessionId = sessionId).Then(ContinueSaga), 
				() => Task.FromResult(_failedReason = new InvalidOperationException()).Then(SagaFailure));
	
	/// <summary>
	/// Only file name, line number and offset are sent to the device; the component id is used just
	/// for the session update.
	/// </summary>
	private Task RemoveFromDevice() => _lspDispatcher.Send(new RemoveBreakpointsCommand
		{
			SessionId = _sessionId.Unwrap(),
			Parameters =  [.._context.Breakpoints.Select(b => new BreakpointParameters{FileName = b.FileName, LineNumber = b.LineNumber, Offset = b.Offset})],
			OnSuccess = ContinueSaga,
			OnFailure = () => Task.FromResult(_removeFromDeviceFailed = true).Then(SagaFailure)
		});

	/// <summary>
	/// Inside the repository update, builds domain breakpoints that include the component UId and
	/// runs RemoveBreakpoints on the session aggregate.
	/// </summary>
	private Task RemoveFromSession() => _sessionRepository.Send(new UpdateSession(session => Task.FromResult(session).Then(aggregate =>
	{
		aggregate.Execute(new RemoveBreakpoints(_context.Breakpoints.Select(breakpoint => new Domain.Session.Breakpoint(breakpoint.ComponentUId, breakpoint.FileName, breakpoint.LineNumber, breakpoint.Offset)).ToFList()));
	}), null, _ => ContinueSaga(), () => Task.FromResult(_failedReason = new InvalidOperationException()).Then(SagaFailure)));

	protected override Task OnSagaCompleted() => Task.CompletedTask.Then(() => { _context.Header.Complete(); });

	/// <summary>
	/// A device failure takes precedence; any other failure sends the stored exception to the error
	/// handler. The header is completed after either report.
	/// </summary>
	protected override Task OnSagaFailed() => (_removeFromDeviceFailed ? _messageBus.Send(new LanguageServerFailedEvent(Resources.LanguageServerFailedHeader, Resources.LanguageServerFailedMessage)) : _errorHandler.Send(_failedReason.Unwrap()))
		.Then(() => { _context.Header.Complete(); });
}
