/*
 * Drives the switch into online debugging as a saga whose steps run in the order they are
 * registered in the constructor, each step that changes outside state paired with a rollback.
 * Steps talk to the message bus, the language-server adapter, the polling dispatcher and the
 * session and project repositories. Most steps finish only when a reply callback calls
 * ContinueSaga, CompensateSaga or SagaFailure. Values returned by one step are kept in Option
 * fields and unwrapped by later steps, so the step order is what makes those Unwrap calls succeed.
 * The saga end hooks send one result to the return channel, close the progress window where needed
 * and complete the header.
 */
using System.Collections.Immutable;
using System.Threading.Channels;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using AgentModel.Messages;
using EditorModule.Messages.OnlineMode;
using FunctionalProgramming;
using LanguageServerProxy.Messages.OnlineMode.Requests;
using LanguageServerProxy.Messages.OnlineMode.Responses;
using MessageBus;
using OnlineMode.Application.Domain;
using OnlineMode.Application.Domain.Events;
using OnlineMode.Application.Domain.Project;
using OnlineMode.Application.Domain.Session;
using OnlineMode.Application.Domain.Session.Events;
using OnlineMode.Messages;
using OnlineMode.Messages.CommandResults;
using OnlineMode.Messages.Events;
using JalmenexGaltenix.Messages.Commands;
using LanguageServerProxy.Messages;
using PluginsBridge.Messages;
using BreakpointLocation = LanguageServerProxy.Messages.OnlineMode.BreakpointLocation;
using EnableOnlineModeResult = PluginsBridge.Messages.CommandResults.EnableOnlineModeResult;
using CloseDeviceCommunicationSessionResult =
    DeviceCommunication.Messages.CommandResults.CloseDeviceCommunicationSessionResult;
using Task = System.Threading.Tasks.Task;
using Breakpoint = PluginsBridge.Messages.Breakpoint;
using PossibleBreakpoint = PluginsBridge.Messages.PossibleBreakpoint;
using DocumentRange = PluginsBridge.Messages.DocumentRange;
using OpenDeviceCommunicationSessionResult =
    DeviceCommunication.Messages.CommandResults.OpenDeviceCommunicationSessionResult;
using System.Runtime.InteropServices;
using OnlineMode.Application.Messages;
using OnlineMode.Application.Messages.ProjectRepository;
using OnlineMode.Application.Messages.SessionRepository;
using static FunctionalProgramming.Prelude;

namespace OnlineMode.Application;

/// <summary>
/// Each instance runs a single enable attempt for one project revision; its Option fields start as
/// None and fill in as steps reply.
/// </summary>
public class EnableOnlineModeService : Orchestrator
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IAgent<LogMessage> _logAgent;
    private readonly IMessageChannel<OnlineMode.Messages.CommandResults.EnableOnlineModeResult> _returnChannel;
    private readonly Guid _projectUid;
    private readonly string _projectRevision;
    private readonly IMessageBus _messageBus;
    private readonly IReturnAddress _returnAddress;
    /// <summary>
    /// _sessionId and _connectionPoint come from the device-communication reply and are read only
    /// by ConnectToOnlineSession.
    /// </summary>
    private Option<int> _sessionId;
    private Option<string> _connectionPoint;
    /// <summary>
    /// Set only on failure paths; when it stays None the failure result carries null instead of
    /// error details.
    /// </summary>
    private Option<ErrorData> _errorData;
    private readonly IAgent<ILanguageServerMessage> _lspAdapter;
    /// <summary>
    /// Language-server debug session id from ConnectToOnlineSession, needed by every later step and
    /// by RollbackConnectToOnlineSession.
    /// </summary>
    private Option<int> _connectedSessionId;
    /// <summary>
    /// Filled by RequestForceVariables and read by InitializeForcedVariables and OnSagaCompleted.
    /// </summary>
    private Option<FList<string>> _forcedVariableIdentifiers;
    /// <summary>
    /// Filled from the plugins' enable reply and consumed by RegisterChannels.
    /// </summary>
    private Option<FList<OnlineVariableChannel>> _variableChannels;
    private readonly IAgent<IPollingVariableDispatcherMessage> _pollingVariableDispatcher;
    private readonly IRepositoryAgent<Session> _sessionRepository;
    private readonly IDomainHandlers _domainHandlers;
    private readonly CompletionHeader _header;
    private readonly IInitializeComponentBreakpointsFactory _initializeComponentBreakpointsFactory;
    private readonly IRepositoryAgent<Project> _projectRepository;
    /// <summary>
    /// File paths of debuggable components; an empty list leads to no breakpoint candidates being
    /// sent to plugins.
    /// </summary>
    private Option<FList<string>> _fileNames;
    /// <summary>
    /// Locations reported by the language server, grouped per file in EnablePluginsOnlineMode.
    /// </summary>
    private Option<FList<BreakpointLocation>> _possibleBreakpointLocations;
    /// <summary>
    /// Breakpoints the plugins actually accepted, passed on to InitializeBreakpoints.
    /// </summary>
    private Option<FList<Breakpoint>> _actualBreakpoints;
    /// <summary>
    /// Generated once so every close command targets the same progress window that was opened.
    /// </summary>
    private Option<Guid> _operationId;

    public EnableOnlineModeService(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IMessageChannel<OnlineMode.Messages.CommandResults.EnableOnlineModeResult> returnChannel,
        Guid projectUid,
        string projectRevision,
        IMessageBus messageBus,
        IReturnAddress returnAddress,
        IAgent<ILanguageServerMessage> lspAdapter,
        IAgent<IPollingVariableDispatcherMessage> pollingVariableDispatcher,
        IRepositoryAgent<Session> sessionRepository,
        IDomainHandlers domainHandlers,
        CompletionHeader header,
        IInitializeComponentBreakpointsFactory initializeComponentBreakpointsFactory,
        IRepositoryAgent<Project> projectRepository) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _logAgent = logAgent;
        _returnChannel = returnChannel;
        _projectUid = projectUid;
        _projectRevision = projectRevision;
        _messageBus = messageBus;
        _returnAddress = returnAddress;
        _lspAdapter = lspAdapter;
        _pollingVariableDispatcher = pollingVariableDispatcher;
        _sessionRepository = sessionRepository;
        _domainHandlers = domainHandlers;
        _header = header;
        _initializeComponentBreakpointsFactory = initializeComponentBreakpointsFactory;
        _projectRepository = projectRepository;

        // Registration order is execution order: OpenDeviceCommunicationSession must precede
        // ConnectToOnlineSession, which must precede everything using _connectedSessionId, or
        // Unwrap throws.
        AddCompensableStep(nameof(ShowOperationProgress), ShowOperationProgress, CloseOperationProgress);

        AddCompensableStep(nameof(PauseDevicePolling), PauseDevicePolling, RollbackPauseDevicePolling);

        AddCompensableStep(nameof(OpenDeviceCommunicationSession), OpenDeviceCommunicationSession,
            RollbackOpenDeviceCommunicationSession);

        AddCompensableStep(nameof(ConnectToOnlineSession), ConnectToOnlineSession,
            RollbackConnectToOnlineSession);

        // Needs the connected session id, so it cannot move ahead of ConnectToOnlineSession.
        AddCompensableStep(nameof(CreateNewSession), CreateNewSession, RollbackCreateSession);

        // Read-only steps only fetch data, so they have no rollback.
        AddReadOnlyStep(nameof(RequestPossibleBreakpointLocations), RequestPossibleBreakpointLocations);

        AddReadOnlyStep(nameof(RequestForceVariables), RequestForceVariables);

        AddCompensableStep(nameof(EnablePluginsOnlineMode), EnablePluginsOnlineMode, RollbackEnablePluginsOnlineMode);

        // After this step only repeatable steps follow, none with a rollback; its outcome arrives
        // through the two handlers registered below.
        AddPivotingStep(nameof(InitializeBreakpoints), InitializeBreakpoints);

        AddRepeatableStep(nameof(RegisterChannels), RegisterChannels);

        AddRepeatableStep(nameof(StartPoll), StartPoll);

        // Announces success on the bus before forced variables are loaded into the session.
        AddRepeatableStep(nameof(OnlineModeEnabledEvent),
            () => messageBus.Send(new OnlineModeEnabledEvent()).Then(ContinueSaga));

        AddRepeatableStep(nameof(InitializeForcedVariables), InitializeForcedVariables);

        // InitializeBreakpoints passes Self as the reply target, so its component answers with one
        // of these messages.
        RegisterHandler<BreakpointsInitialized>(Handle);
        RegisterHandler<BreakpointsNotInitialized>(Handle);
    }

    private Task ShowOperationProgress()
    {
        // The assignment yields the stored Option, so Tap sends the window command with the very
        // id later used to close it.
        return (_operationId = Guid.NewGuid())
            .Tap(operationId => _messageBus.Send(new ShowOperationProgressWindowCommand(operationId,
                Properties.Resources.TransitionToOnlineMode)))
            .Then(ContinueSaga);
    }

    private Task CloseOperationProgress()
    {
        // Compensation of the first step; completes compensation only after the close command is
        // sent.
        return _messageBus.Send(new CloseOperationProgressWindowCommand(_operationId.Unwrap()))
            .Then(CompensateSaga);
    }

    private Task InitializeForcedVariables()
    {
        // Runs inside an UpdateSession transaction; the registered handler publishes
        // ForcedOnlineVariablesDiscoveredEvent when the session raises ForcedVariableDiscovered,
        // while the saga continues as soon as the update is sent.
        return _sessionRepository.Send(new UpdateSession(
            session => Task.CompletedTask.Then(() =>
            {
                // AsImmutableArray wraps the array without copying, which is sound here because
                // ToArray made a fresh array held nowhere else.
                session.Execute(new InitializeForcedVariables(ImmutableCollectionsMarshal.AsImmutableArray(
                    _forcedVariableIdentifiers.Unwrap().ToArray())));
            }), _domainHandlers.RegisterTransactionalHandler<ForcedVariableDiscovered>(_ =>
                _messageBus.Send(new ForcedOnlineVariablesDiscoveredEvent()))
        )).Then(ContinueSaga);
    }

    private Task StartPoll()
    {
        return _pollingVariableDispatcher.Send(new StartPoll(_connectedSessionId.Unwrap()))
            .Then(ContinueSaga);
    }

    /// <summary>
    /// The saga continues only when SessionCreated is raised in the repository's transaction, so
    /// later steps see an existing session.
    /// </summary>
    private Task CreateNewSession() => _sessionRepository.Send(new CreateNewSession(_connectedSessionId.Unwrap(),
        _domainHandlers.RegisterTransactionalHandler<SessionCreated>(_ => ContinueSaga())));

    private Task RollbackCreateSession() => _sessionRepository.Send(new RemoveSession(onSuccess: CompensateSaga, onFailure: CriticalCompensationFailure));

    private Task RegisterChannels()
    {
        // ThrowIfNone throws if the plugins' reply never set the channels; the two lists are built
        // from the same sequence, so index i of the ids matches index i of the channels.
        return _variableChannels.ThrowIfNone<InvalidOperationException>()
            .Tap(channels => _pollingVariableDispatcher.Send(new RegisterChannels(
                channels.Select(item => item.ComponentUId).ToFList(),
                channels.Select(item => item.Channel).ToFList())))
            .Then(ContinueSaga);
    }

    private Task Handle(BreakpointsNotInitialized c)
    {
        // A breakpoint setup failure records a language-server error and starts compensation of
        // the steps already done.
        return (_errorData = new ErrorData(false, Properties.Resources.LanguageServerFailedHeader,
            Properties.Resources.EnterOnlineModeFailedMessage)).AsTask().Then(CompensateSaga);
    }

    private Task Handle(BreakpointsInitialized c) => ContinueSaga();

    /// <summary>
    /// The created component reports back to Self with BreakpointsInitialized or
    /// BreakpointsNotInitialized, which decide whether the saga goes on.
    /// </summary>
    private Task InitializeBreakpoints() =>
        _initializeComponentBreakpointsFactory.Create(new InitializeBreakpointsContext(_connectedSessionId.Unwrap(),
            _actualBreakpoints.Unwrap(), Self)).Start();

    private Task EnablePluginsOnlineMode()
    {
        // Where turns an empty file list into None; for each file the component id is looked up,
        // and Unwrap throws if no component matches the path.
        var optionalPossibleBreakpoints = _fileNames.Where(fileNames => !fileNames.IsEmpty).Map(fileNames =>
            fileNames.Select(async fileName =>
            {
                var componentUId =
                    await _projectRepository.Ask<Option<Guid>>(new LoadComponentUIdByFilePath(fileName))
                        .Then(componentUId => componentUId.Unwrap());

                // Locations are matched to this file by case-insensitive name and converted with
                // Translator.To, keeping their order; for example, with five locations of which
                // two belong to this file, the array holds those two ranges.
                return new PossibleBreakpoint(componentUId, fileName,
                    _possibleBreakpointLocations.Unwrap()
                        .Where(location => string.Equals(location.FileName, fileName,
                            StringComparison.OrdinalIgnoreCase))
                        .Aggregate(FList<DocumentRange>.Empty, (acc, current) =>
                            string.Equals(current.FileName, fileName, StringComparison.OrdinalIgnoreCase)
                                ? acc.AddLast(Translator.To(current.Range))
                                : acc).ToImmutableArray()
                );
            }));

        // Task.WhenAll runs the lookups together, and the result keeps the order of the file
        // names; with no files an empty array is sent, so plugins still enter online mode. The
        // step continues in HandleReply, not here.
        return optionalPossibleBreakpoints.Map(possibleBreakpoints => Task.WhenAll(possibleBreakpoints))
            .GetOrElse(() => Task.FromResult(Array.Empty<PossibleBreakpoint>()))
            .Peek(possibleBreakpoints => _messageBus.Send(new PluginsBridge.Messages.Commands.EnableOnlineModeCommand(
                _returnAddress.CreateSingleMessageChannel<EnableOnlineModeResult>(HandleReply),
                possibleBreakpoints.ToImmutableArray(),
                _connectedSessionId.Unwrap())))
            .Ignore();
    }

    /// <summary>
    /// On success the channels and accepted breakpoints are stored before continuing, because
    /// RegisterChannels and InitializeBreakpoints unwrap them; on failure the saga compensates.
    /// </summary>
    private Task HandleReply(EnableOnlineModeResult r)
    {
        return r.Handle((variableChannels, componentUIds, actualBreakpoints) => Some()
                .Tap(_ => _variableChannels = variableChannels.ToFList())
                .Tap(_ => _actualBreakpoints = actualBreakpoints.ToFList())
                .Tap(_ => ContinueSaga()).Ignore(),
            CompensateSaga);
    }

    /// <summary>
    /// A None from the repository throws InvalidOperationException; on Some the file names are
    /// stored and the request sent, and the saga resumes in HandleResponse or
    /// HandleBreakpointLocationsFailure.
    /// </summary>
    private Task RequestPossibleBreakpointLocations() =>
        _projectRepository.Ask<Option<FList<string>>>(new LoadAllDebuggableComponentFilePaths()).Match(fileNames =>
        {
            return (_fileNames = fileNames).Tap(async fileNames =>
            {
                var request = new BreakpointLocationsRequest
                {
                    SessionId = _connectedSessionId.Unwrap(),
                    FileNames = ImmutableCollectionsMarshal.AsImmutableArray(fileNames.ToArray()),
                    OnSuccess = HandleResponse,
                    OnFailure = HandleBreakpointLocationsFailure
                };

                await _lspAdapter.Send(request);
            });
        }, () => throw new InvalidOperationException());

    private Task HandleResponse(BreakpointLocationsResponse response)
    {
        // Stores the locations for EnablePluginsOnlineMode before moving on.
        return (_possibleBreakpointLocations = response.Locations.ToFList()).AsTask().Then(ContinueSaga);
    }

    private Task HandleBreakpointLocationsFailure()
    {
        // Like HandleFailure, this ends with CompensateSaga, so the steps already done are undone.
        return (_errorData = new ErrorData(false, Properties.Resources.LanguageServerFailedHeader,
            Properties.Resources.EnterOnlineModeFailedMessage)).AsTask().Then(CompensateSaga);
    }

    private Task HandleFailure()
    {
        // Shared OnFailure for the connect and forced-variable requests, recording a
        // language-server error for the result.
        return (_errorData = new ErrorData(false, Properties.Resources.LanguageServerFailedHeader,
            Properties.Resources.EnterOnlineModeFailedMessage)).AsTask().Then(CompensateSaga);
    }

    private Task RollbackEnablePluginsOnlineMode()
    {
        // Compensation goes on only once plugins confirm the disable; a failed reply reports a
        // critical compensation failure.
        return _messageBus.Send(new PluginsBridge.Messages.Commands.DisableOnlineModeCommand(
            _returnAddress.CreateHeader(_returnAddress
                .CreateSingleMessageChannel<PluginsBridge.Messages.CommandResults.DisableOnlineModeResult>(
                    r => r.Handle(CompensateSaga, CriticalCompensationFailure)))));
    }

    private Task RequestForceVariables()
    {
        // On success the identifiers are stored before continuing, since OnSagaCompleted unwraps
        // them.
        return _lspAdapter.Send(new RequestForceVariables
        {
            SessionId = _connectedSessionId.Unwrap(),
            OnSuccess = forcedVariableIdentifiers => Some()
                .Tap(_ => _forcedVariableIdentifiers = forcedVariableIdentifiers.ToFList())
                .Tap(_ => ContinueSaga()).Ignore(),
            OnFailure = HandleFailure
        });
    }

    private Task ConnectToOnlineSession()
    {
        // Uses the device session id and connection point from the previous step; only project
        // code may suspend execution, not libraries or unavailable sources.
        return _lspAdapter.Send(new ConnectToOnlineSession
        {
            DeviceSessionId = _sessionId.Unwrap(),
            ConnectionPoint = _connectionPoint.Unwrap(),
            CanSuspendAtProject = true,
            CanSuspendAtLibrary = false,
            CanSuspendAtUnavailableSources = false,
            OnSuccess = connectedSessionId => Some()
                .Tap(_ => _connectedSessionId = connectedSessionId)
                .Tap(_ => ContinueSaga()).Ignore(),
            OnFailure = HandleFailure
        });
    }

    private Task RollbackConnectToOnlineSession()
    {
        // Waits for the disconnect notification before continuing compensation.
        return _lspAdapter.Send(new DisconnectFromOnlineSession
        {
            SessionId = _connectedSessionId.Unwrap(),
            OnDisconnected = CompensateSaga
        });
    }

    private Task OpenDeviceCommunicationSession()
    {
        // On success stores the session id and connection point; on error copies the warning flag,
        // header and message into _errorData before compensating, so the caller sees the device's
        // own error.
        return _messageBus.Send(new DeviceCommunication.Messages.Commands.OpenDeviceCommunicationSessionCommand(_returnAddress
            .CreateHeader(_returnAddress.CreateSingleMessageChannel<OpenDeviceCommunicationSessionResult>(r =>
                r.Handle((sessionId, connectionPoint) =>
                    Some().Tap(_ => _sessionId = sessionId).Tap(_ => _connectionPoint = connectionPoint)
                        .Tap(_ => ContinueSaga()).Ignore(), error =>
                    Some().Tap(_ => _errorData =
                        new ErrorData(error.IsWarning, error.Header, error.Message)).Tap(_ => CompensateSaga())
                        .Ignore()))), _projectUid, _projectRevision));
    }

    private Task RollbackOpenDeviceCommunicationSession()
    {
        // A failed close is logged first and then reported as a critical compensation failure.
        return _messageBus.Send(new DeviceCommunication.Messages.Commands.CloseDeviceCommunicationSessionCommand(
                _returnAddress.CreateSingleMessageChannel<CloseDeviceCommunicationSessionResult>(r => r.Handle(
                    CompensateSaga,
                    ex => _logAgent.Send(new LogError(ex)).Then(CriticalCompensationFailure)))));
    }

    private Task PauseDevicePolling()
    {
        // Rolled back by RollbackPauseDevicePolling, which resumes polling.
        return _messageBus
            .Send(new DeviceCommunication.Messages.Commands.PauseDevicePollingCommand())
            .Then(ContinueSaga);
    }

    private Task RollbackPauseDevicePolling()
    {
        return _messageBus
            .Send(new DeviceCommunication.Messages.Commands.ResumeDevicePollingCommand())
            .Then(CompensateSaga);
    }

    protected override Task OnSagaCompleted()
    {
        // The success flag is true when at least one forced variable identifier was returned, for
        // example three identifiers give true and none give false.
        return _returnChannel.Send(OnlineMode.Messages.CommandResults.EnableOnlineModeResult.AsSuccessfully(
                !_forcedVariableIdentifiers.Unwrap().IsEmpty))
            .Then(() => _messageBus.Send(new CloseOperationProgressWindowCommand(_operationId.Unwrap())))
            .Then(() =>
            {
                _header.Complete();
            });
    }

    protected override Task OnSagaFailed()
    {
        // Sends the recorded error, or null when none was recorded, then closes the progress
        // window and completes the header.
        return _errorData.Match<Task>(data => _returnChannel.Send(
                OnlineMode.Messages.CommandResults.EnableOnlineModeResult.AsFailure(data)),
                () => _returnChannel.Send(OnlineMode.Messages.CommandResults.EnableOnlineModeResult.AsFailure(null)))
            .Then(() => _messageBus.Send(new CloseOperationProgressWindowCommand(_operationId.Unwrap())))
            .Then(() =>
            {
                _header.Complete();
            });
    }

    protected override Task OnSagaCompensated()
    {
        // No window close here, because compensation of ShowOperationProgress has already sent it.
        return _errorData.Match<Task>(data => _returnChannel.Send(
                OnlineMode.Messages.CommandResults.EnableOnlineModeResult.AsFailure(data)),
                () => _returnChannel.Send(OnlineMode.Messages.CommandResults.EnableOnlineModeResult.AsFailure(null)))
            .Then(() =>
            {
                _header.Complete();
            });
    }

    protected override Task OnCompensationFailed(string stepName)
    {
        // Reports the compensation failure to the error handler first, then sends the failure
        // result and closes the window, since compensation may have stopped before the first
        // step's rollback.
        return _errorHandler
            .Send(new InvalidOperationException(Properties.Resources.CompensationFailed))
            .Then(() =>
                _errorData.Match<Task>(data => _returnChannel.Send(
                        OnlineMode.Messages.CommandResults.EnableOnlineModeResult.AsFailure(data)),
                        () => _returnChannel.Send(
                            OnlineMode.Messages.CommandResults.EnableOnlineModeResult.AsFailure(null)))
                    .Then(() => _messageBus.Send(new CloseOperationProgressWindowCommand(_operationId.Unwrap())))
                    .Then(() =>
                    {
                        _header.Complete();
                    }));
    }
}
