/*
 * Runs as a message agent that keeps the current device setting, the last published device info,
 * the polling state, a poll process id and an optional online session, and changes them only from
 * its registered handlers. Start and resume hand polling to the poll service, passing Self and a
 * failure callback. That service then sends PollingResult and ContinuePolling messages back here,
 * where they are filtered by process id and state. Writes and session opening go to their services
 * with the stored setting, and closing a session logs out over RPC. State changes are published on
 * the message bus, and command results go to each command's header result channel.
 */
using DeviceCommunication.Messages;
using DeviceCommunication.Messages.CommandResults;
using DeviceCommunication.Messages.Commands;
using DeviceCommunication.Messages.Events;
using FunctionalProgramming;
using MessageBus;
using static FunctionalProgramming.Prelude;
using DeviceCommunication.Exceptions;
using static DeviceCommunication.Messages.Commands.StopDevicePollingCommand;
using static DeviceCommunication.Properties.Resources;
using AgentModel;
using PlcCommunicationLibrary.Domain;
using static FunctionalProgramming.OptionExtensions;
using static FunctionalProgramming.TaskEx;
using PlcCommunicationLibrary.Public.Exceptions;
using AgentModel.Contract;
using Ninject;
using AgentModel.Implementations;

namespace DeviceCommunication;

using ErrorData = Messages.ErrorData;

internal partial class ProcessDispatcher : BaseReplyAgent
{
    /// <summary>
    /// Used only to log out the stored session when a close command arrives.
    /// </summary>
    private readonly IRpcJsonCommunication _rpcJsonCommunication;
    /// <summary>
    /// Two cancellation agents of the same interface are told apart by the injection attribute: one
    /// issues tokens for polling, the other for writes.
    /// </summary>
    public ProcessDispatcher(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IWriteProjectToDeviceService writeProjectToDeviceService,
        IPollDeviceService pollDeviceService,
        [InjectAgent(InjectingAgentType.PoolProcess)] ICancellationAgent poolCancellation,
        [InjectAgent(InjectingAgentType.WriteProcess)] ICancellationAgent writeCancellation,
        IMessageBus messageBus,
        IOpenOnlineSessionService openOnlineSessionService,
        IRpcJsonCommunication rpcJsonCommunication) :
        base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _writeProjectToDeviceService = writeProjectToDeviceService;
        _pollDeviceService = pollDeviceService;
        _poolCancellation = poolCancellation;
        _writeCancellation = writeCancellation;
        _messageBus = messageBus;
        _openOnlineSessionService = openOnlineSessionService;
        _rpcJsonCommunication = rpcJsonCommunication;
        // Every setting field starts empty until a start or update command replaces it, so events
        // sent before then carry empty address and credentials.
        _deviceSetting = new DeviceSetting(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        // Default info means nothing is known yet, so the first polling result that differs from
        // it is published.
        _deviceInfo = default;

        // Each message type is routed to the Handle overload taking that type; only
        // GetDeviceSetting is an ask whose handler returns a value to the caller.
        RegisterHandler<ContinuePolling>(Handle);
        RegisterHandler<PollingResult>(Handle);
        RegisterHandler<WriteProjectToDeviceCommand>(Handle);
        RegisterHandler<WriteToDevice>(Handle);
        RegisterHandler<StartDevicePollingCommand>(Handle);
        RegisterHandler<UpdateDeviceSetting>(Handle);
        RegisterHandler<StopDevicePollingCommand>(Handle);
        RegisterAskHandler<GetDeviceSetting, DeviceSetting>(Handle);
        RegisterHandler<PauseDevicePollingCommand>(Handle);
        RegisterHandler<ResumeDevicePollingCommand>(Handle);
        RegisterHandler<OpenDeviceCommunicationSessionCommand>(Handle);
        RegisterHandler<CloseDeviceCommunicationSessionCommand>(Handle);
        RegisterHandler<DisconnectDeviceCommand>(Handle);
    }

    private readonly IAgent<Exception> _errorHandler;
    private readonly IWriteProjectToDeviceService _writeProjectToDeviceService;
    private readonly IOpenOnlineSessionService _openOnlineSessionService;
    private readonly IPollDeviceService _pollDeviceService;
    private readonly ICancellationAgent _poolCancellation;
    private readonly ICancellationAgent _writeCancellation;
    private readonly IMessageBus _messageBus;
    private DeviceSetting _deviceSetting;
    private DeviceInfo _deviceInfo;
    /// <summary>
    /// Gates ContinuePolling (Started only) and Resume (Paused only); Disconnect sets Stopped.
    /// </summary>
    private DevicePollingState _devicePollingState;
    /// <summary>
    /// Raised on every start and resume, so messages tagged with an older id are dropped. Example: after two
    /// starts the id is 2, and a late PollingResult carrying 1 is ignored.
    /// </summary>
    private uint _currentPollProcessId;
    /// <summary>
    /// Stays None until an open succeeds; it is cleared only by a successful logout.
    /// </summary>
    private Option<PlcCommunicationSession> _currentSession = None;

    /// <summary>
    /// The success result is sent before DeviceDisconnectedEvent is published; any exception in
    /// these steps is turned into a failure result instead.
    /// </summary>
    private Task Handle(DisconnectDeviceCommand c) =>
        TryCatch(async () =>
        {
            Option<Unit> o = Some();
            // Stopped makes the next ContinuePolling fail its state check, so no further poll is
            // issued.
            o = o.Tap(_ => { _devicePollingState = DevicePollingState.Stopped; });
            o = o.Tap(_ => { _deviceInfo = default; });
            return await o.Tap(async _ => await c.Header.ResultChannel.Send(DisconnectDeviceResult.AsSuccessfully()))
                .Tap(async _ => await _messageBus.Send(
                    new DeviceDisconnectedEvent(_deviceSetting.IpAddress,
                                _deviceSetting.Port,
                                _deviceSetting.User,
                                _deviceSetting.Password)));
        })
        .MatchError(async ex =>
        {
            await c.Header.ResultChannel.Send(DisconnectDeviceResult.AsFailure(ex));
        }, CancellationToken.None);

    private Task Handle(StartDevicePollingCommand c)
    {
        Option<Unit> o = Some();
        o = o.Tap(_ =>
        {
            // Incremented before polling restarts so results still in flight from an earlier start
            // no longer match.
            _currentPollProcessId++;
            _deviceInfo =  default;
            _deviceSetting = new DeviceSetting(c.Login, c.Password, c.IpAddress, c.Port, c.TargetId, c.TargetVersion, c.Modification);
            _devicePollingState = DevicePollingState.Started;
        });
        return o.Tap(async _ => await StartDevicePolling()).Ignore();
    }

    /// <summary>
    /// The process id is kept; Resume raises it, so only the loop that Resume starts goes on. Info
    /// is cleared so the first result after resuming is published again.
    /// </summary>
    private Task Handle(PauseDevicePollingCommand c)
    {
        Option<Unit> o = Some();

        o = o.Tap(_ => { _devicePollingState = DevicePollingState.Paused; });
        o = o.Tap(_ => { _deviceInfo =  default; });

        return o.Tap(async _ => await _messageBus.Send(new DevicePollingPausedEvent(_deviceSetting.IpAddress, _deviceSetting.Port, _deviceSetting.User, _deviceSetting.Password))).Ignore();
    }

    /// <summary>
    /// On success the session is stored and its id and connection point are returned. On failure,
    /// known exceptions become specific error data; any other exception goes to the error handler,
    /// and a failure result without data is sent.
    /// </summary>
    private Task Handle(OpenDeviceCommunicationSessionCommand c) =>
        _openOnlineSessionService
            .OpenOnlineSession(c.ProjectUId, c.ProjectRevision, _deviceSetting, CancellationToken.None)
            .Match(session => 
            {
                Option<Unit> o = Some();
                o = o.Tap(_ => { _currentSession = session; });
                return o.Tap(async _ => await c.Header.ResultChannel.Send(OpenDeviceCommunicationSessionResult.AsSuccessfully(session.SessionID, session.ConnectionPoint))).Ignore();
            },
                ex =>
                {
                    var errorData = ToErrorData(ex);
                    return errorData.Match(
                        async errorData => await c.Header.ResultChannel.Send(OpenDeviceCommunicationSessionResult.AsFailure(errorData)),
                        async () =>
                        {
                            await _errorHandler.Send(ex);
                            await c.Header.ResultChannel.Send(OpenDeviceCommunicationSessionResult.AsFailure());
                        });
                }, CancellationToken.None);

    /// <summary>
    /// With no stored session the reply is a failure carrying InvalidOperationException. If logout
    /// fails the session stays stored, so a later close can try again; it is cleared only after the
    /// success result is sent.
    /// </summary>
    private Task Handle (CloseDeviceCommunicationSessionCommand c) =>
        _currentSession.Match(session =>
                _rpcJsonCommunication
                                .Logout(session, CancellationToken.None)
                                .Match(
                                    _ => c.Header.ResultChannel
                                        .Send(CloseDeviceCommunicationSessionResult.AsSuccessfully())
                                        .Then(() => _currentSession = None),
                                    ex => c.Header.ResultChannel
                                        .Send(CloseDeviceCommunicationSessionResult.AsFailure(ex)), CancellationToken.None),
            () => c.Header.ResultChannel.Send(CloseDeviceCommunicationSessionResult.AsFailure(new InvalidOperationException())));

    /// <summary>
    /// Works only from Paused; in Started or Stopped the command is dropped and no reply is sent.
    /// </summary>
    private Task Handle(ResumeDevicePollingCommand c)
    {
        Option<Unit> o = Some();
        o = o.Where(_ => _devicePollingState == DevicePollingState.Paused);
        o = o.Tap(_ => { _devicePollingState = DevicePollingState.Started; });
        o = o.Tap(_ => { _currentPollProcessId++; });
        o = o.Tap(_ => { _deviceInfo = default; });
        return o.Tap(async _ => await StartDevicePolling()).Ignore();
    }

    /// <summary>
    /// The started event and the poll service start run at the same time. The cancellation source
    /// from the polling agent is disposed by Using once the service's task ends. The service gets
    /// Self to send messages back and OnPollingFailed for a failed start.
    /// </summary>
    private Task StartDevicePolling() =>
        Task.WhenAll(
            _messageBus.Send(new DevicePollingStartedEvent(_deviceSetting.IpAddress)),
            _poolCancellation.CreateCancellationSource().Using(cancellation =>
                _pollDeviceService.Handle(new StartPolling(
                        new DeviceAddress(_deviceSetting.IpAddress, _deviceSetting.Port),
                        new DeviceInformation(_deviceSetting.TargetId, _deviceSetting.TargetVersion,
                        _deviceSetting.Modification), Self, _deviceSetting.User, _deviceSetting.Password,
                        OnPollingFailed, _currentPollProcessId, cancellation.Token))));

    /// <summary>
    /// Results whose process id is not the current one, or that come while polling is not started,
    /// are dropped before anything is built.
    /// </summary>
    private Task Handle(PollingResult result)
    {
        Option<Unit> o = Some();
        // When the result carries no autorun value, the previous one is kept. The application
        // counts as running only when DeviceInfo is present and reports it.
        Option<DeviceInfo> maybeDeviceInfo = o.Where(_ => result.ProcessId == _currentPollProcessId
                                                       && _devicePollingState == DevicePollingState.Started)
                          .Map(_ => new DeviceInfo(result.DeviceInfo?.DeviceName,
                                            result.DeviceInfo?.DeviceVersion,
                                            result.DeviceInfo?.DeviceModel,
                                            result.DeviceInfo?.DeviceModification,
                                            result.Error?.ErrorTitle,
                                            result.Error?.ErrorMessage,
                                            result.IsAutorunMode.GetOrElse(_deviceInfo.IsAutorunMode),
                                            result.DeviceInfo is {IsApplicationRunning: true }));

        // Publishing happens only when the new info is not equal to the stored info by Equals, so
        // repeated identical results send no event.
        maybeDeviceInfo = maybeDeviceInfo.Where(info => !Equals(info, _deviceInfo));

        maybeDeviceInfo = maybeDeviceInfo.Tap(info => { _deviceInfo = info; });

        // IsFailure on the new info chooses DeviceConnectionLostEvent with the error text,
        // otherwise DeviceConnectedEvent with the device details.
        return maybeDeviceInfo.Tap(newDeviceState => newDeviceState.IsFailure ?
                    _messageBus.Send(new DeviceConnectionLostEvent(
                        newDeviceState.ErrorMessage,
                        newDeviceState.ErrorTitle,
                        _deviceSetting.IpAddress,
                        _deviceSetting.Port,
                        _deviceSetting.User,
                        _deviceSetting.Password)) :
                        _messageBus.Send(new DeviceConnectedEvent(
                            newDeviceState.DeviceName, 
                            newDeviceState.DeviceVersion,
                            newDeviceState.DeviceModel,
                            newDeviceState.DeviceModification, 
                            newDeviceState.IsAutorunMode, 
                            _deviceSetting.IpAddress,
                            _deviceSetting.Port,
                            _deviceSetting.User,
                            _deviceSetting.Password,
                            newDeviceState.IsApplicationRunning)));
    }

    /// <summary>
    /// Both checks must pass; a stale id or a paused or stopped state drops the message, and no
    /// further poll is made from it.
    /// </summary>
    private Task Handle(ContinuePolling c)
    {
        Option<Unit> o = Some();
        o = o.Where(_ => c.ProcessId == _currentPollProcessId);
        o = o.Where(_ => _devicePollingState == DevicePollingState.Started);

        return o.Tap(async _ =>
        {
            // Each poll gets a fresh source from the polling agent and reads _deviceSetting again,
            // so an updated address takes effect on the next poll.
            await _poolCancellation.CreateCancellationSource().Using(cancellation =>
                 c.Poll(new DeviceAddress(_deviceSetting.IpAddress, _deviceSetting.Port), Self,
                    _currentPollProcessId, cancellation.Token));
        });
    }

    /// <summary>
    /// Replaces the setting without restarting polling or publishing an event; it is used by the
    /// next poll, write or session open.
    /// </summary>
    private void Handle(UpdateDeviceSetting c)
    {
        _deviceSetting = c.Setting;
    }

    /// <summary>
    /// Calls Write directly, while WriteProjectToDeviceCommand goes through WriteWithSettingCheck.
    /// Both pass the header and this agent, so the service can reply and reach back.
    /// </summary>
    private Task Handle(WriteToDevice c) =>
        _writeCancellation.CreateCancellationSource().Using(cancellation =>
            _writeProjectToDeviceService.Write(
                new WriteProjectToDeviceService.WriteFiles(
                    _deviceSetting,
                    c.Data,
                    c.FilesNames,
                    c.Header,
                    this,
                    cancellation.Token)));

    private Task Handle(WriteProjectToDeviceCommand c) =>
         _writeCancellation.CreateCancellationSource().Using(cancellation =>
            _writeProjectToDeviceService.WriteWithSettingCheck(
                new WriteProjectToDeviceService.WriteFiles(
                    _deviceSetting,
                    c.Files,
                    c.FileNames,
                    c.Header,
                    this,
                    cancellation.Token)));
    
    /// <summary>
    /// Storing the failed info first means a later polling result equal to it is not published
    /// again.
    /// </summary>
    private async Task OnPollingFailed(DeviceInfo info)
    {
        _deviceInfo = info;

        await _messageBus.Send(new StartPollingFailedEvent(info.ErrorMessage, info.ErrorTitle,
            _deviceSetting.IpAddress,
            _deviceSetting.Port,
            _deviceSetting.User,
            _deviceSetting.Password));
    }

    /// <summary>
    /// Returns whatever is stored, including the empty initial setting if no start or update has
    /// arrived.
    /// </summary>
    private DeviceSetting Handle(GetDeviceSetting c) =>
        _deviceSetting;

    /// <summary>
    /// Maps only the listed session exceptions to error data; the first flag is true only for a
    /// device/project mismatch. Every other exception yields None, which the open handler sends to
    /// the error handler.
    /// </summary>
    private static Option<ErrorData> ToErrorData(Exception exception) =>
        exception switch
        {
            SingleSessionViolationException => new ErrorData(false, EnterOnlineModeFailedTitle, DeviceBusyErrorMessage),
            WrongSessionException or CommunicationTimeoutException => new ErrorData(false, EnterOnlineModeFailedTitle, EnterOnlineModeErrorMessage),
            DeviceProjectMismatchException => new ErrorData(true, EnterOnlineModeImpossibleTitle, EnterOnlineModeDeviceProjectMismatchErrorMessage),
            _ => None
        };
}
