/*
 * Stops device polling. The message adapter has already cancelled the running poll tokens; here
 * the state becomes Stopped, so a ContinuePolling still on its way issues no further poll (only a
 * new start polls again), the last device info is forgotten, and the sender gets its
 * StopDevicePollingResult.
 */
using DeviceCommunication.Messages.CommandResults;
using DeviceCommunication.Messages.Commands;

namespace DeviceCommunication;

internal partial class ProcessDispatcher
{
    private Task Handle(StopDevicePollingCommand c)
    {
        _devicePollingState = DevicePollingState.Stopped;
        _deviceInfo = default;
        return c.Header.ResultChannel.Send(new StopDevicePollingResult());
    }
}
