/*
 * Contract for writing a list of parameters to a device and reporting overall success as a bool.
 */
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceOperations.Interfaces;

public interface IDeviceConfigWriter
{
    Task<bool> WriteConfigAsync(DeviceAggregate device, List<Parameter> parameters, CancellationToken ct = default);
}
