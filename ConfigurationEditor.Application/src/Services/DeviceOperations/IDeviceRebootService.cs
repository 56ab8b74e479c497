using ConfigurationEditor.Application.Domain;

namespace ConfigurationEditor.Application.Services.DeviceOperations;

/// <summary>
/// Interface for device reboot operations
/// </summary>
public interface IDeviceRebootService
{
    /// <summary>
    /// Reboot device
    /// </summary>
    Task<bool> RebootAsync(DeviceAggregate device, CancellationToken ct = default);
}
