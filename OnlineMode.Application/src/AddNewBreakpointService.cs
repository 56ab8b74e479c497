/*
 * Adds breakpoints as a saga with three steps, registered in order: read the session id, set the
 * breakpoints on the device through the language server, then record the breakpoints the device
 * returns in the session aggregate. Each step passes its result to the next through a field, so no
 * step can run before the one that fills its input. A failure path sets either the device-failure
 * flag or an exception. OnSagaFailed uses that to choose between publishing a language-server
 * failure event and handing the exception to the error handler. Both completion and failure end by
 * completing the request header.
 */
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using FunctionalProgramming;
using LanguageServerProxy.Messages;
using LanguageServerProxy.Messages.OnlineMode;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using LanguageServerProxy.Messages.OnlineMode.Responses;
using MessageBus;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Messages.Events;
using OnlineMode.Application.Properties;
using static FunctionalProgramming.TaskEx;

namespace OnlineMode.Application;

internal class AddNewBreakpointService : Orchestrator
{
    private readonly IRepositoryAgent<Session> _sessionRepository;
    private readonly IAgent<ILanguageServerMessage> _lspDispatcher;
    private readonly IMessageBus _messageBus;
    private readonly IAgent<Exception> _errorHandler;
    private readonly AddNewBreakpointContext _context;

    /// <summary>
    /// Filled by LoadSessionId; SetBreakpointsOnDevice unwraps it, so it must be Some before the
    /// device step runs.
    /// </summary>
    private Option<int> _sessionId;
    /// <summary>
    /// Set by the session-lookup and session-update failure paths; OnSagaFailed unwraps it only
    /// when the device step did not fail.
    /// </summary>
    private Option<Exception> _failedReason;
    /// <summary>
    /// True only when the language server reports failure, which makes OnSagaFailed publish an
    /// event instead of forwarding an exception.
    /// </summary>
    private bool _setOnDeviceFailed;
    /// <summary>
    /// The breakpoints as the device reports them after setting, not the requested ones;
    /// AddBreakpointsToSession records these.
    /// </summary>
    private Option<ImmutableArray<LanguageServerProxy.Messages.OnlineMode.Breakpoint>> _breakpoints;

    public AddNewBreakpointService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IRepositoryAgent<Session> sessionRepository,
        IAgent<ILanguageServerMessage> lspDispatcher,
        IMessageBus messageBus,
        AddNewBreakpointContext context
    )
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _sessionRepository = sessionRepository;
        _lspDispatcher = lspDispatcher;
        _messageBus = messageBus;
        _context = context;
        // The kinds follow the data flow: a read that can fail without side effects, the device
        // call as the pivot, then a session write registered as repeatable.
        AddReadOnlyStep(nameof(LoadSessionId), LoadSessionId);
        AddPivotingStep(nameof(SetBreakpointsOnDevice), SetBreakpointsOnDevice);
        AddRepeatableStep(nameof(AddBreakpointsToSession), AddBreakpointsToSession);
    }

    /// <summary>
    /// None means there is no session to attach breakpoints to, so the saga fails with an
    /// InvalidOperationException.
    /// </summary>
    private Task LoadSessionId() =>
        _sessionRepository
            .Ask<Option<int>>(new LoadSessionId())
            .Match(
                sessionId => (_sessionId = sessionId).AsTask().Then(ContinueSaga),
                () => (_failedReason = new InvalidOperationException()).AsTask().Then(SagaFailure)
            );

    /// <summary>
    /// Only file name, line number and offset go to the device; the component id is not sent and is
    /// recovered later by file name.
    /// </summary>
    private Task SetBreakpointsOnDevice() =>
        _lspDispatcher.Send(
            new SetBreakpointsCommand
            {
                SessionId = _sessionId.Unwrap(),
                OnSuccess = result => (_breakpoints = result.Breakpoints).AsTask().Then(ContinueSaga),
                OnFailure = () => (_setOnDeviceFailed = true).AsTask().Then(SagaFailure),
                Parameters =
                [
                    .. _context.Breakpoints.Select(b => new BreakpointParameters
                    {
                        FileName = b.FileName,
                        LineNumber = b.LineNumber,
                        Offset = b.Offset
                    })
                ]
            }
        );

    private Task AddBreakpointsToSession() =>
        _sessionRepository.Send(
            new UpdateSession(session =>
                session
                    .AsTask()
                    .Then(aggregate =>
                    {
                        // Each returned breakpoint is translated together with the component id of
                        // a requested breakpoint that has the same file name.
                        aggregate.Execute(
                            new Domain.Session.Commands.AddBreakpoints(
                                _breakpoints
                                    .Unwrap()
                                    .Select(breakpoint => Translator.From(
                                        FindComponentUIdByFileName(breakpoint.FileName),
                                        breakpoint
                                    ))
                                    .ToFList()
                            )
                        );
                    }),
                onSuccess: _ => ContinueSaga(),
                onFailure: () => (_failedReason = new InvalidOperationException()).AsTask().Then(SagaFailure)
            )
        );

    /// <summary>
    /// Matches file names case-insensitively, so a returned "Main.st" maps to a requested
    /// "MAIN.ST", and the first match wins. If nothing matches, ThrowIfNone raises an
    /// InvalidOperationException inside the session update.
    /// </summary>
    private Guid FindComponentUIdByFileName(string fileName) =>
        _context
            .Breakpoints.FirstOrDefault(c =>
                string.Equals(c.FileName, fileName, StringComparison.OrdinalIgnoreCase)
            )
            .AsOption()
            .ThrowIfNone<InvalidOperationException>()
            .Map(component => component.ComponentUId)
            .Unwrap();

    protected override Task OnSagaCompleted() =>
        Task.CompletedTask.Then(() =>
        {
            _context.Header.Complete();
        });

    /// <summary>
    /// The device-failure flag picks the reporting path; any other failure is forwarded as the
    /// stored exception.
    /// </summary>
    protected override Task OnSagaFailed() =>
        (
            _setOnDeviceFailed
                ? _messageBus.Send(
                        new LanguageServerFailedEvent(
                            Resources.LanguageServerFailedHeader,
                            Resources.LanguageServerFailedMessage
                        )
                    )
                : _errorHandler.Send(_failedReason.Unwrap())
        ).Then(() =>
        {
            // Completed after reporting in both outcomes, so whoever waits on the header sees the
            // request end even when it failed.
            _context.Header.Complete();
        });
}
