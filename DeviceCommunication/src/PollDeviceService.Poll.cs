/*
 * The follow-up polling round that ContinuePolling carries back to the dispatcher. It knows only
 * the device address, so it asks the device for its information without logging in: the autorun
 * flag stays unknown (the dispatcher keeps the last one) and the reply reports name, version,
 * model, modification and whether the application runs. A failure is sent as a failed
 * PollingResult, which the dispatcher publishes as a lost connection. Every round but a cancelled
 * one schedules the next, so a device that answers again is reported as connected again.
 */
using AgentModel.Contract;
using DeviceCommunication.Messages;
using FunctionalProgramming;
using PlcCommunicationLibrary.Public.Exceptions;

namespace DeviceCommunication;

internal partial class PollDeviceService
{
    private Task Poll(DeviceAddress address, IAgent sender, uint processId, CancellationToken token) =>
        ParseSetting(address.IpAddress, address.Port)
            .Bind(tuple => _rpcJsonCommunication.IsConnected(tuple.Item1, tuple.Item2, token), token)
            .Match(plcInfo => sender.Send(PollingResult.AsSuccessful(
                        plcInfo.Hostname,
                        plcInfo.FirmwareVersion,
                        plcInfo.Model,
                        plcInfo.Modification,
                        plcInfo.IsRunning,
                        Prelude.None,
                        processId))
                    .Then(() => StartNext(sender, processId)),
                exception => exception switch
                {
                    OperationCanceledException => Task.CompletedTask,
                    _ => sender.Send(ToPollingFailure(exception, processId))
                        .Then(() => StartNext(sender, processId))
                }, token);

    /// <summary>
    /// The same titles and messages the first round reports through its failure callback.
    /// </summary>
    private static PollingResult ToPollingFailure(Exception exception, uint processId) =>
        exception switch
        {
            CommunicationTimeoutException => PollingResult.AsFailure(Properties.Resources.CommunicationTimeoutErrorTitle, Properties.Resources.CheckCredentionalsErrorMessage, processId),
            WrongInputDataException => PollingResult.AsFailure(Properties.Resources.WrongInputDataErrorTitle, Properties.Resources.WrongInputDataErrorMessage, processId),
            _ => PollingResult.AsFailure(Properties.Resources.ConnectionErrorTitle, exception.Message, processId)
        };
}
