/*
 * Runs one polling round for a controller: the address and port strings are parsed, then the
 * connection check, login, autostart read and logout run as one chained result. Success is sent to
 * the requesting agent, and failure is mapped to a titled message. Only a successful round
 * schedules another, by a delayed ContinuePolling message to the same agent, so a failed or
 * cancelled round ends the cycle.
 */
using System.Net;
using AgentModel.Contract;
using DeviceCommunication.Messages;
using FunctionalProgramming;
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;

namespace DeviceCommunication;

internal partial class PollDeviceService : IPollDeviceService
{
    private readonly IRpcJsonCommunication _rpcJsonCommunication;
    private readonly IDelayService _delayService;

    public PollDeviceService(IRpcJsonCommunication rpcJsonCommunication, IDelayService delayService)
    {
        _rpcJsonCommunication = rpcJsonCommunication;
        _delayService = delayService;
    }
    
    /// <summary>
    /// The plcInfo from IsConnected is carried through login so that success can report it with the
    /// autostart flag. Logout's own result is dropped by Map. Parse errors are
    /// InvalidOperationException, so they reach the default branch and show their resource text
    /// under the connection error title.
    /// </summary>
    public Task Handle(StartPolling c) => Prelude.Some((
            token: c.Token,
            OnPollingFailure: c.OnPollingFailure,
            sender: c.Sender,
            settings: new DeviceSetting(c.Login, c.Password, c.Address.IpAddress, c.Address.Port, c.DeviceInformation.TargetId, c.DeviceInformation.TargetVersion, c.DeviceInformation.Modification),
            processId: c.ProcessId))
        .Tap(tpl => ParseSetting(tpl.settings.IpAddress, tpl.settings.Port)
            .Bind(tuple => _rpcJsonCommunication.IsConnected(tuple.Item1, tuple.Item2, tpl.token), tpl.token)
            .Bind(plcInfo =>
                _rpcJsonCommunication.Login(tpl.settings, tpl.token)
                    .Bind(session =>
                        _rpcJsonCommunication.IsAutoRunEnabled(session, tpl.token)
                            .OnFailure(_ => _rpcJsonCommunication.Logout(session, CancellationToken.None))
                            .Bind(isAutoRunEnabled =>
                                _rpcJsonCommunication.Logout(session, tpl.token)
                                    .Map(_ => (isAutoRunEnabled, plcInfo), tpl.token), tpl.token), tpl.token), tpl.token)
            .Match(tuple => tpl.sender.Send(PollingResult.AsSuccessful(
                    tuple.plcInfo.Hostname,
                    tuple.plcInfo.FirmwareVersion,
                    tuple.plcInfo.Model,
                    tuple.plcInfo.Modification,
                    tuple.plcInfo.IsRunning,
                    tuple.isAutoRunEnabled,
                    tpl.processId))
                .Then(() => StartNext(tpl.sender, tpl.processId)),
                exception => exception switch
                {
                    CommunicationTimeoutException => tpl.OnPollingFailure(new DeviceInfo(Properties.Resources.CommunicationTimeoutErrorTitle, Properties.Resources.CheckCredentionalsErrorMessage)),
                    WrongInputDataException => tpl.OnPollingFailure(new DeviceInfo(Properties.Resources.WrongInputDataErrorTitle, Properties.Resources.WrongInputDataErrorMessage)),
                    OperationCanceledException => Task.CompletedTask,
                    _ => tpl.OnPollingFailure(new DeviceInfo(Properties.Resources.ConnectionErrorTitle, exception.Message))
                }, tpl.token));

    /// <summary>
    /// Not awaited: Handle finishes once the success message is sent, and ContinuePolling with Poll
    /// and the same processId reaches the agent after the delay.
    /// </summary>
    private void StartNext(IAgent sender, uint processId)
    {
        _delayService.Delay(2000).ContinueWith(_ => 
            sender.Send(new ContinuePolling(Poll, processId)));
    }
    
    private static Result<(IPAddress, int)> ParseSetting(string ip, string port)
    {
        if (!IPAddress.TryParse(ip, out var address))
            return new Result<(IPAddress, int)>(new InvalidOperationException(Properties.Resources.InvalidIpAddress));
        if (!int.TryParse(port, out var portNumber))
            return new Result<(IPAddress, int)>(new InvalidOperationException(Properties.Resources.InvalidPort));

        return (address, portNumber);
    }
}
