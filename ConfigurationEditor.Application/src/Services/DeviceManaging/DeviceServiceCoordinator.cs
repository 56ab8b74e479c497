/*
 * Keeps one DeviceService per registered device id in a concurrent dictionary, builds each from
 * the shared reader, writer, reboot and wrapper dependencies, and relays every service's
 * StatusChanged through one DeviceStatusChanged event. Registering an id that is already present
 * replaces and disposes the earlier service. Read, write, reboot and polling calls first pass
 * ValidateDeviceAsync, which logs and fails unless the device is pinging and online, while
 * LoadDeviceConfigAsync only needs the device to be registered. Removal, Reset and Dispose always
 * unsubscribe a service before disposing it, so a discarded service no longer reaches listeners.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Services.DeviceOperations;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages;
using AgentModel.Contract;

namespace ConfigurationEditor.Application.Services.DeviceManaging;

/// <summary>
/// Координатор сервисов зарегистрированных устройств
/// </summary>
internal class DeviceServiceCoordinator : IDeviceServiceCoordinator, IDisposable
{
    /// <summary>
    /// Carries the device id, event and parameters from whichever registered service reported the
    /// change, so one subscription covers every device.
    /// </summary>
    public event Action<Guid, DeviceEvent, DeviceParameters>? DeviceStatusChanged;

    /// <summary>
    /// At most one service per ComponentUId, and every service stored here has
    /// OnDeviceStatusChanged attached.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DeviceService> _deviceServices = new();
    private readonly IAgent<LogMessage> _logAgent;
    private readonly ICsDevWrapper _csDevWrapper;
    private readonly IDeviceConfigReader _configReader;
    private readonly IDeviceConfigWriter _configWriter;
    private readonly IDeviceRebootService _rebootService;

    public DeviceServiceCoordinator(
        IAgent<LogMessage> logAgent,
        ICsDevWrapper csDevWrapper,
        IDeviceConfigReader configReader,
        IDeviceConfigWriter configWriter,
        IDeviceRebootService rebootService)
    {
        _logAgent = logAgent;
        _csDevWrapper = csDevWrapper;
        _configReader = configReader;
        _configWriter = configWriter;
        _rebootService = rebootService;
    }

    public void RegisterDevice(IAggregate device)
    {
        // Only DeviceAggregate is accepted; any other aggregate throws before the dictionary is
        // touched, so an existing registration survives.
        if (device is not DeviceAggregate deviceAgg)
            throw new InvalidOperationException("Некорректный тип агрегата");

        var deviceId = device.ComponentUId;

        // Удаляем старую регистрацию, если есть
        if (_deviceServices.TryRemove(deviceId, out var oldService))
        {
            // Detaching before Dispose keeps the replaced service from raising DeviceStatusChanged
            // after the new one takes over.
            oldService.StatusChanged -= OnDeviceStatusChanged;
            oldService.Dispose();
        }

        // Создаём новый DeviceService через конструктор, передавая операции сервиса
        var deviceService = new DeviceService(
            deviceAgg,
            _logAgent,
            _configReader,
            _configWriter,
            _rebootService,
            _csDevWrapper);

        deviceService.StatusChanged += OnDeviceStatusChanged;

        // TryAdd fails only if another thread added the same id after the TryRemove above; the new
        // service is then detached and disposed before throwing, so it does not leak.
        if (!_deviceServices.TryAdd(deviceId, deviceService))
        {
            deviceService.StatusChanged -= OnDeviceStatusChanged;
            deviceService.Dispose();
            throw new InvalidOperationException($"Не удалось зарегистрировать устройство {deviceId}");
        }
    }

    public void AddDevice(IAggregate device)
    {
        RegisterDevice(device);
        // ConnectDevice may leave the device unstarted without error if its service is not ready.
        ConnectDevice(device.ComponentUId);
    }

    public void ConnectDevice(Guid deviceId)
    {
        if (!_deviceServices.TryGetValue(deviceId, out var service))
            throw new InvalidOperationException($"Device {deviceId} not registered");

        // Start runs only when pinging is not already active and the service is ready, so repeated
        // calls do nothing and an unready device stays registered but idle.
        if (!service.PingActive && service.IsReady)
            service.Start();
    }

    public void DisconnectDevice(Guid deviceId)
    {
        // Unknown ids are ignored here, unlike ConnectDevice, which throws.
        if (_deviceServices.TryGetValue(deviceId, out var deviceService))
            deviceService.Stop();
    }

    public void RemoveDevice(Guid deviceId)
    {
        // Blocks the calling thread until cancellation and asynchronous disposal have finished.
        RemoveDeviceAsync(deviceId).GetAwaiter().GetResult();
    }

    public async Task RemoveDeviceAsync(Guid deviceId)
    {
        if (_deviceServices.TryGetValue(deviceId, out var deviceService))
        {
            // A running operation is cancelled whether or not the device is online, unlike
            // CancelCurrentOperation(Guid).
            if (deviceService.IsOperationInProgress)
                deviceService.CancelCurrentOperation();

            // Another caller may have removed the id since the lookup; only the caller whose
            // TryRemove succeeds disposes, so a service is disposed once.
            if (_deviceServices.TryRemove(deviceId, out deviceService))
            {
                deviceService.StatusChanged -= OnDeviceStatusChanged;
                await DisposeDeviceAsync(deviceService);
            }
        }
    }

    public IDeviceService? GetDeviceService(Guid deviceId)
    {
        _deviceServices.TryGetValue(deviceId, out var service);
        return service;
    }

    public void Reset()
    {
        var servicesToDispose = new List<DeviceService>();
        foreach (var kvp in _deviceServices)
        {
            // Only entries this call actually removes are collected, so one taken meanwhile by
            // RemoveDeviceAsync is not disposed twice; disposal happens after enumeration.
            if (_deviceServices.TryRemove(kvp.Key, out var service))
                servicesToDispose.Add(service);
        }

        foreach (var service in servicesToDispose)
        {
            service.StatusChanged -= OnDeviceStatusChanged;
            service.Dispose();
        }
    }

    // ---------- Выполнение операций ----------

    private async Task<(bool IsValid, DeviceService? Device)> ValidateDeviceAsync(Guid deviceId)
    {
        // Returns a non-null device only together with true; callers use device! only after
        // checking isValid.
        if (!_deviceServices.TryGetValue(deviceId, out var device))
        {
            await _logAgent.Send(new LogMessage($"Device {deviceId} not found"));
            return (false, null);
        }

        if (!device.PingActive || device.OnlineStatus != DeviceOnlineStatus.OnLine)
        {
            await _logAgent.Send(new LogMessage($"Device {deviceId} is not connected or offline"));
            return (false, null);
        }

        return (true, device);
    }

    public async Task<(OperationResult, DeviceParameters?)> LoadDeviceConfigAsync(Guid deviceId,
        CancellationToken ct = default)
    {
        if (!_deviceServices.TryGetValue(deviceId, out var device))
        {
            await _logAgent.Send(new LogMessage($"Device {deviceId} not found"));
            return (OperationResult.Failure, null);
        }

        // Unlike the read and write calls, loading needs no active ping or online status.
        return await device.LoadConfigAsync(ct);
    }

    public async Task<(OperationResult, DeviceParameters?)> ReadDeviceConfigAsync(Guid deviceId, CancellationToken ct = default)
    {
        var (isValid, device) = await ValidateDeviceAsync(deviceId);
        if (!isValid)
            return (OperationResult.Failure, null);

        return await device!.ReadConfigAsync(ct);
    }

    public async Task<(OperationResult, DeviceParameters?)> ReadDeviceParametersAsync(Guid deviceId,
        List<Parameter> parameters, CancellationToken ct = default)
    {
        var (isValid, device) = await ValidateDeviceAsync(deviceId);
        if (!isValid)
            return (OperationResult.Failure, null);

        return await device!.ReadParametersAsync(parameters, ct);
    }

    public async Task<OperationResult> WriteDeviceParametersAsync(Guid deviceId, List<Parameter> parameters, CancellationToken ct = default)
    {
        var (isValid, device) = await ValidateDeviceAsync(deviceId);
        if (!isValid)
            return OperationResult.Failure;

        return await device!.WriteConfigAsync(parameters, ct);
    }

    public async Task<OperationResult> RebootDeviceAsync(Guid deviceId, CancellationToken ct = default)
    {
        var (isValid, device) = await ValidateDeviceAsync(deviceId);
        if (!isValid)
            return OperationResult.Failure;

        return await device!.RebootAsync(ct);
    }

    public async Task<OperationResult> StartPolling(Guid deviceId)
    {
        var (isValid, device) = await ValidateDeviceAsync(deviceId);
        if (!isValid)
            return OperationResult.Failure;

        // The method is asynchronous only because validation may log; Success means validation
        // passed and polling was requested.
        device!.StartPolling();
        return OperationResult.Success;
    }

    public async Task<OperationResult> StopPolling(Guid deviceId)
    {
        var (isValid, device) = await ValidateDeviceAsync(deviceId);
        if (!isValid)
            return OperationResult.Failure;

        device!.StopPolling();
        return OperationResult.Success;
    }

    public void CancelCurrentOperation(Guid deviceId)
    {
        // Cancellation is dropped silently when the device is unknown, not pinging or offline.
        if (_deviceServices.TryGetValue(deviceId, out var device)
            && device.PingActive
            && device.OnlineStatus == DeviceOnlineStatus.OnLine)
        {
            device.CancelCurrentOperation();
        }
    }

    // ---------- События и ресурсы ----------

    private void OnDeviceStatusChanged(Guid deviceId, DeviceEvent deviceEvent, DeviceParameters deviceData)
    {
        DeviceStatusChanged?.Invoke(deviceId, deviceEvent, deviceData);
    }

    public void Dispose()
    {
        // Same as Reset, so afterwards the coordinator holds no services but still accepts new
        // registrations.
        Reset();
    }

    private async Task DisposeDeviceAsync(DeviceService device)
    {
        try
        {
            // The service is already out of the dictionary here; a disposal failure is logged with
            // the device id and swallowed, so RemoveDeviceAsync still completes.
            await device.DisposeAsync();
        }
        catch (Exception ex)
        {
            await _logAgent.Send(new LogMessage($"Device dispose error for {device.DeviceId}: {ex.Message}"));
        }
    }
}
