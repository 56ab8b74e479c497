/*
 * Declares the contract for handling many devices by Guid. The per-device calls delegate to that
 * device's IDeviceService, which GetDeviceService can return as a nullable value. Devices enter
 * from an IAggregate through AddDevice or RegisterDevice and are connected or disconnected by id.
 * They leave through RemoveDevice or its async form. Status changes surface through
 * DeviceStatusChanged with the same arguments as StatusChanged.
 */
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceManaging;

/// <summary>
/// Multi-device service coordinator interface
/// </summary>
internal interface IDeviceServiceCoordinator : IDisposable
{
    // Events
    event Action<Guid, DeviceEvent, DeviceParameters> DeviceStatusChanged;

    // Lifecycle
    void AddDevice(IAggregate device);
    void RegisterDevice(IAggregate device);
    void ConnectDevice(Guid deviceId);
    void DisconnectDevice(Guid deviceId);
    void RemoveDevice(Guid deviceId);
    Task RemoveDeviceAsync(Guid deviceId);

    // Queries
    IDeviceService? GetDeviceService(Guid deviceId);

    // Methods
    void Reset();

    // Configuration operations (delegate to per-device service)
    Task<(OperationResult, DeviceParameters)> LoadDeviceConfigAsync(Guid deviceId, CancellationToken ct = default);
    Task<(OperationResult, DeviceParameters)> ReadDeviceConfigAsync(Guid deviceId, CancellationToken ct = default);
    Task<(OperationResult, DeviceParameters)> ReadDeviceParametersAsync(Guid deviceId, List<Parameter> parameters, CancellationToken ct = default);
    Task<OperationResult> WriteDeviceParametersAsync(Guid deviceId, List<Parameter> parameters, CancellationToken ct = default);

    // Polling control (delegate to per-device service)
    Task<OperationResult> StartPolling(Guid deviceId);
    Task<OperationResult> StopPolling(Guid deviceId);
    Task<OperationResult> RebootDeviceAsync(Guid deviceId, CancellationToken ct = default);

    // Cancellation (delegate to per-device service)
    void CancelCurrentOperation(Guid deviceId);
}
