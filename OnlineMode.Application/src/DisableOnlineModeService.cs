/*
 * Disables online mode as an ordered chain of steps registered with the Orchestrator base. Each
 * step starts an asynchronous send and advances only when its reply or callback calls
 * ContinueSaga. Replies may instead call CompensateSaga, SagaFailure or
 * CriticalCompensationFailure. The session id recorded by RemoveSession is the only state one step
 * hands to another, and DisconnectFromOnlineSession reads it. Every outcome hook sends exactly one
 * DisableOnlineModeResult to the return channel and then completes the header.
 */
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using FunctionalProgramming;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using MessageBus;
using OnlineMode.Application.Domain.Events;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Messages.SessionRepository;
using OnlineMode.Application.Properties;
using PluginsBridge.Messages;
using PluginsBridge.Messages.Commands;
using PluginsBridge.Messages.CommandResults;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using OnlineMode.Application.Messages;
using DisableOnlineModeResult = OnlineMode.Messages.CommandResults.DisableOnlineModeResult;
using Breakpoint = PluginsBridge.Messages.Breakpoint;

namespace OnlineMode.Application
{
    public class DisableOnlineModeService : Orchestrator
    {
        private readonly IAgent<Exception> _errorHandler;
        private readonly IMessageBus _messageBus;
        private readonly IMessageChannel<DisableOnlineModeResult> _returnChannel;
        private readonly IReturnAddress _returnAddress;
        private readonly IRepositoryAgent<Session> _sessionRepository;
        private readonly IDomainHandlers _domainHandlers;
        private readonly IAgent<LanguageServerProxy.Messages.ILanguageServerMessage> _lspAdapter;
        private readonly CompletionHeader _header;
        /// <summary>
        /// Empty until the SessionRemoved handler in RemoveSession fills it, so only steps
        /// registered after RemoveSession may read it.
        /// </summary>
        private Option<int> _sessionId;

        public DisableOnlineModeService(
            IAgent<Exception> errorHandler,
            IAgent<LogMessage> logAgent,
            IMessageBus messageBus,
            IMessageChannel<DisableOnlineModeResult> returnChannel,
            IReturnAddress returnAddress,
            IAgent<OnlineMode.Application.Messages.IPollingVariableDispatcherMessage> pollingVariableDispatcher,
            IRepositoryAgent<Session> sessionRepository,
            IDomainHandlers domainHandlers,
            IAgent<LanguageServerProxy.Messages.ILanguageServerMessage> lspAdapter,
            CompletionHeader header
        ) : base(errorHandler, logAgent)
        {
            _errorHandler = errorHandler;
            _messageBus = messageBus;
            _returnChannel = returnChannel;
            _returnAddress = returnAddress;
            _sessionRepository = sessionRepository;
            _domainHandlers = domainHandlers;
            _lspAdapter = lspAdapter;
            _header = header;
            
            // Registration order is execution order: StopPoll needs the plugins already out of
            // live mode, and DisconnectFromOnlineSession needs RemoveSession to have recorded the
            // session id.
            AddReadOnlyStep(nameof(CanDisableOnlineMode), CanDisableOnlineMode);
            AddCompensableStep(nameof(DisablePluginsOnlineMode), DisablePluginsOnlineMode, RollbackDisablePluginsOnlineMode);
            // The dispatcher calls back once polling has stopped, and that callback continues the
            // saga; without it the saga would stall here.
            AddPivotingStep(nameof(StopPoll), () => pollingVariableDispatcher.Send(new OnlineMode.Application.Messages.StopPoll(() => Task.CompletedTask.Then(ContinueSaga))));

            AddRepeatableStep(nameof(RemoveSession), RemoveSession);
            AddRepeatableStep(nameof(DisconnectFromOnlineSession), DisconnectFromOnlineSession);
            AddRepeatableStep(nameof(CloseDeviceCommunicationSession), CloseDeviceCommunicationSession);
            AddRepeatableStep(nameof(ResumeDevicePolling), ResumeDevicePolling);
        }

        /// <summary>
        /// A stored session id means a session is active, so the saga continues. With no id the
        /// saga is rejected with the formatted message, and OnSagaRejected still reports success to
        /// the caller.
        /// </summary>
        private Task CanDisableOnlineMode() =>
            _sessionRepository
                .Ask<Option<int>>(new LoadSessionId())
                .Match(
                    id => ContinueSaga(),
                    () => RejectSaga(string.Format(Resources.OnlineModeAlreadyDisabled, Name))
                );

        /// <summary>
        /// The plugins bridge answers on a one-shot channel carried in the header. A success result
        /// continues the saga, and a failure result starts compensation.
        /// </summary>
        private Task DisablePluginsOnlineMode()
        {
            return _messageBus.Send(
                new DisableOnlineModeCommand(
                    _returnAddress.CreateHeader(
                        _returnAddress.CreateSingleMessageChannel<PluginsBridge.Messages.CommandResults.DisableOnlineModeResult>(
                            r =>
                                r.Handle(ContinueSaga, CompensateSaga)
                        )
                    )
                )
            );
        }

        /// <summary>
        /// The transactional handler fires once the repository has removed the session. It records
        /// that session's id before continuing, so the id is set by the time the next step runs.
        /// </summary>
        private Task RemoveSession() =>
            _sessionRepository.Send(
                new OnlineMode.Application.Messages.SessionRepository.RemoveSession(
                    _domainHandlers
                        .RegisterTransactionalHandler(
                            (SessionRemoved ev) =>
                                Prelude.Some()
                                    .Tap(_ =>
                                    {
                                        _sessionId = ev.SessionId;
                                    })
                                    .Tap(_ => ContinueSaga())
                        )
                ));

        /// <summary>
        /// Unwrap assumes RemoveSession already stored the id. The language server signals
        /// completion through OnDisconnected, which continues the saga.
        /// </summary>
        private Task DisconnectFromOnlineSession()
        {
            return _lspAdapter.Send(new DisconnectFromOnlineSession
            {
                SessionId = _sessionId.Unwrap(),
                OnDisconnected = ContinueSaga
            });
        }

        /// <summary>
        /// A failed close marks the whole saga as failed rather than compensating, because these
        /// steps come after the StopPoll step.
        /// </summary>
        private Task CloseDeviceCommunicationSession()
        {
            return _messageBus.Send(
                new DeviceCommunication.Messages.Commands.CloseDeviceCommunicationSessionCommand(
                    _returnAddress.CreateSingleMessageChannel<DeviceCommunication.Messages.CommandResults.CloseDeviceCommunicationSessionResult>(r =>
                            r.Handle(ContinueSaga, _ => SagaFailure())
                    )
                )
            );

        }

        /// <summary>
        /// No reply is awaited here, so the saga continues as soon as the send task completes.
        /// </summary>
        private Task ResumeDevicePolling()
        {
            return _messageBus.Send(new DeviceCommunication.Messages.Commands.ResumeDevicePollingCommand())
                .Then(ContinueSaga);
        }

        /// <summary>
        /// Undoes DisablePluginsOnlineMode by re-enabling plugin online mode with no breakpoints.
        /// The arrays in a success result are ignored and compensation goes on. A failure result is
        /// treated as a critical compensation failure.
        /// </summary>
        private Task RollbackDisablePluginsOnlineMode()
        {
            return _messageBus.Send(
                new EnableOnlineModeCommand(
                        _returnAddress.CreateSingleMessageChannel<EnableOnlineModeResult>(r =>
                            r.Handle(
                                (ImmutableArray<OnlineVariableChannel> _, ImmutableArray<Guid> _, ImmutableArray<Breakpoint> _) => CompensateSaga(), 
                                CriticalCompensationFailure)),
                        ImmutableArray<PossibleBreakpoint>.Empty,
                        0
                )
            );
        }

        /// <summary>
        /// Sends success and then completes the header, so the caller gets its result before the
        /// completion.
        /// </summary>
        protected override Task OnSagaCompleted()
        {
            return _returnChannel.Send(DisableOnlineModeResult.AsSuccessfully()).Then(_header.Complete);
        }

        /// <summary>
        /// Sends failure and then completes the header.
        /// </summary>
        protected override Task OnSagaFailed()
        {
            return _returnChannel.Send(DisableOnlineModeResult.AsFailure()).Then(_header.Complete);
        }

        /// <summary>
        /// Sends failure, because the compensated plugins are back in online mode.
        /// </summary>
        protected override Task OnSagaCompensated()
        {
            return _returnChannel.Send(DisableOnlineModeResult.AsFailure()).Then(_header.Complete);
        }

        /// <summary>
        /// Sends the error to the error handler first, then reports failure and completes the
        /// header.
        /// </summary>
        protected override Task OnCompensationFailed(string stepName)
        {
            return _errorHandler.Send(new InvalidOperationException(Resources.CompensationFailed))
                .Then(() => _returnChannel.Send(DisableOnlineModeResult.AsFailure()))
                .Then(_header.Complete);
        }

        /// <summary>
        /// Reached when no session was active, so online mode is already off and the request counts
        /// as successful.
        /// </summary>
        protected override Task OnSagaRejected()
        {
            return _returnChannel.Send(OnlineMode.Messages.CommandResults.DisableOnlineModeResult.AsSuccessfully()).Then(_header.Complete);
        }
    }
}
