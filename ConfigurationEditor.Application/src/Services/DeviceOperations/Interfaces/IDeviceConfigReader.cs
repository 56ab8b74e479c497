/*
 * Contract for reading either a device's whole configuration or only selected parameters, each
 * yielding DeviceParameters or null.
 */
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceOperations.Interfaces;

public interface IDeviceConfigReader
{
    Task<DeviceParameters?> ReadConfigAsync(DeviceAggregate device, CancellationToken ct = default);

    Task<DeviceParameters?> ReadParametersAsync(
        DeviceAggregate device,
        List<Parameter> parameters,
        CancellationToken ct = default);
}
