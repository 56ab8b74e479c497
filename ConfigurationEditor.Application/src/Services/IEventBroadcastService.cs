/*
 * Announces device events to the rest of the program. Each method sends one notification for a
 * device id, or for a factory name when asking to add a device, and returns a task to await.
 */
using ConfigurationEditor.Messages;

namespace ConfigurationEditor.Application.Services
{
    internal interface IEventBroadcastService
    {
        Task BroadcastDeviceOnlineAsync(Guid deviceId);
        Task BroadcastDeviceOfflineAsync(Guid deviceId);
        Task BroadcastDeviceIsRebootingAsync(Guid deviceId);
        Task BroadcastDeviceConnectionStartedAsync(Guid deviceId);
        Task BroadcastDeviceConnectionErrorAsync(Guid deviceId, string errorMessage);
        Task BroadcastAddDeviceRequestCreatedAsync(string deviceFactoryName);
        Task BroadcastPreparedValuesStateChangedAsync(Guid deviceId, PreparedValuesState state);
    }
}
