using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceOperations;

/// <summary>
/// Interface for device configuration writing service
/// </summary>
public interface IDeviceConfigWriter
{
    /// <summary>
    /// Write configuration to device
    /// </summary>
    Task<bool> WriteConfigAsync(DeviceAggregate device, List<Parameter> parameters, CancellationToken ct = default);
}
