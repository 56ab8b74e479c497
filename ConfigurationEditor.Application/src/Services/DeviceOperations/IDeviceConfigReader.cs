using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceOperations;

/// <summary>
/// Interface for device configuration reading service
/// </summary>
public interface IDeviceConfigReader
{
    /// <summary>
    /// Read all device parameters (full config)
    /// </summary>
    Task<DeviceParameters?> ReadConfigAsync(DeviceAggregate device, CancellationToken ct = default);

    /// <summary>
    /// Read selected device parameters
    /// </summary>
    Task<DeviceParameters?> ReadParametersAsync(DeviceAggregate device, List<Parameter> parameters, CancellationToken ct = default);
}
