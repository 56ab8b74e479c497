/*
 * Contract for rebooting a device and reporting success as a bool.
 */
using ConfigurationEditor.Application.Domain;

namespace ConfigurationEditor.Application.Services.DeviceOperations.Interfaces;

public interface IDeviceRebootService
{
   Task<bool> RebootAsync(DeviceAggregate device, CancellationToken ct = default);
}
