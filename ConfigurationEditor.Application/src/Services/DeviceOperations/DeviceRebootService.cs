/*
 * Sends a reboot command to one device through the native driver, choosing the TCP or RTU call
 * from the connection type. Status 0 gives true; a non-zero status or an exception is logged and
 * gives false, while cancellation is rethrown to the caller.
 */
using AgentModel.Contract;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceOperations;

public class DeviceRebootService : IDeviceRebootService
{
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ICsDevWrapper _csDevWrapper;

    public DeviceRebootService(IAgent<LogMessage> logAgent, ICsDevWrapper csDevWrapper)
    {
        _logAgent = logAgent;
        _csDevWrapper = csDevWrapper;
    }

    public async Task<bool> RebootAsync(DeviceAggregate device, CancellationToken ct = default)
    {
        return await Task.Run(async () =>
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                var status = 0;
                // Перезагрузка выполняется синхронно в потоке
                if (device.ConnectionType == DeviceCommunication.ConnectionType.TCP) {
                    // This call blocks on a thread-pool thread, and ct is checked only before and
                    // after it.
                    status = _csDevWrapper.RebootDeviceTcp(device.ToNativeTcp());
                } else {
                    status = _csDevWrapper.RebootDeviceRtu(device.ToNativeRtu());
                }
                ct.ThrowIfCancellationRequested();

                if (status != 0)
                {
                    await _logAgent.Send(new LogMessage($"Failed to reboot device {device.ComponentUId}, status: {status}"));
                    return false;
                }

                // True means the driver returned status 0 for the command; the method does not
                // wait for the device to come back up.
                await _logAgent.Send(new LogMessage($"Reboot command sent to {device.ComponentUId}"));
                return true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exc)
            {
                await _logAgent.Send(new LogMessage($"Error rebooting device {device.ComponentUId}: {exc.Message}"));
                return false;
            }
        }, ct);
    }
}
