/*
 * Declares the contract for one device's service, identified by DeviceId. It reports online
 * status, the ping and polling flags, and which operation is running or scheduled. It raises
 * StatusChanged with the device id, the event and a DeviceParameters value. Load, full read,
 * partial read, write and reboot are async and cancellable, and each returns an OperationResult,
 * paired with parameters where something is read.
 */
using System.Threading;
using System.Threading.Tasks;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Services.DeviceOperations;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceManaging;

/// <summary>
/// Device service interface for managing individual devices
/// </summary>
internal interface IDeviceService : IDisposable, IAsyncDisposable
{
    // Device info
    Guid DeviceId { get; }
    DeviceOnlineStatus OnlineStatus { get; }
    bool PingActive { get; }
    bool PollingActive { get; }
    bool IsOperationInProgress { get; }
    DeviceOperationType? OperationInProgressType { get; }
    /// <summary>
    /// Takes an operation type, so callers can ask whether a particular kind, such as Reboot, is
    /// scheduled.
    /// </summary>
    bool IsOperationScheduled(DeviceOperationType operationType);

    // Events
    event Action<Guid, DeviceEvent, DeviceParameters> StatusChanged;

    // Operations
    void Start();
    void Stop();
    Task StopAsync();

    // Configuration operations
    Task<(OperationResult, DeviceParameters)> LoadConfigAsync(CancellationToken ct = default);
    Task<(OperationResult, DeviceParameters)> ReadConfigAsync(CancellationToken ct = default);
    Task<(OperationResult, DeviceParameters)> ReadParametersAsync(List<Parameter> parameters, CancellationToken ct = default);
    Task<OperationResult> WriteConfigAsync(List<Parameter> parameters, CancellationToken ct = default);

    // Device commands
    Task<OperationResult> RebootAsync(CancellationToken ct = default);

    // Control
    void CancelCurrentOperation();
    void StartPolling();
    void StopPolling();
}
