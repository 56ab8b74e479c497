/*
 * Runs one device's background work as three loops started together on the thread pool: a queue
 * processor for exclusive operations, a ping scheduler and a polling scheduler. All three share
 * _deviceAccessSemaphore so only one of them talks to the device at a time. Ping and polling try
 * it with a zero timeout and skip their round when it is busy, while the queue processor waits for
 * it. Each public operation wraps an internal method and a TaskCompletionSource in an
 * ExclusiveOperation, which the processor runs under a linked token while _exclusiveGate records
 * it as active. Start must be called before queued operations can run, and StopAsync cancels
 * everything and waits briefly for the loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using AgentModel.Contract;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Services.DeviceManaging;
using ConfigurationEditor.Application.Services.DeviceOperations;
using ConfigurationEditor.DeviceCommunication;
using DeviceOnlineStatus = ConfigurationEditor.Application.Helpers.DeviceOnlineStatus;

namespace ConfigurationEditor.Application.Services.DeviceManaging;

internal class DeviceService : IDeviceService, IDisposable, IAsyncDisposable
{
    private const int PingIntervalSeconds = 10;
    /// <summary>
    /// When an exclusive operation is active, the ping loop rechecks every 3 seconds instead of the
    /// normal 10, so pinging resumes soon after the operation ends.
    /// </summary>
    private const int ExtraOperationWaitSeconds = 3;
    /// <summary>
    /// Polling waits this long before each attempt, so the first poll happens no earlier than 30
    /// seconds after Start.
    /// </summary>
    private const int PollingIntervalSeconds = 30;
    /// <summary>
    /// Each internal operation links this timeout with its caller token. When the timeout fires,
    /// the resulting OperationCanceledException lands in the same handler as a user cancel, so it
    /// is reported as Cancelled rather than Failure.
    /// </summary>
    private const int OperationTimeoutSeconds = 300;
    /// <summary>
    /// The first failed check raises ConnectionError through the status change. Failures 2 and 3
    /// keep counting, and at the third TryReportConnectionError raises ConnectionError once more.
    /// It does not raise it again until a successful check resets the counter.
    /// </summary>
    private const int MaxPingFailures = 3;
    /// <summary>
    /// Pause after a successful reboot before pinging resumes, giving the device time to come back.
    /// </summary>
    private const int RebootDelaySeconds = 2;

    /// <summary>
    /// StopAsync waits at most 1.5 seconds for the loops and swallows the timeout, so a loop that
    /// is stuck in a device call may still be running after its fields are cleared.
    /// </summary>
    private static readonly TimeSpan StopTimeout = TimeSpan.FromMilliseconds(1500);

    private readonly IAgent<LogMessage> _logAgent;
    private readonly ICsDevWrapper _csDevWrapper;

    /// <summary>
    /// Supplies the connection type, current and pending addresses, and the native connection
    /// structures used by the online checks.
    /// </summary>
    private readonly ConfigurationEditor.Application.Domain.DeviceAggregate _device;

    // --- Состояние pings ---
    private int _pingFailuresCount;
    /// <summary>
    /// Set once the failure threshold has been reported. It is cleared by any successful check, so
    /// the threshold event fires once per run of failures.
    /// </summary>
    private bool _connectionErrorReported;
    /// <summary>
    /// Cleared by StopAsync and by PausePing during a reboot. While it is false, the ping loop
    /// keeps running but idles in 10-second steps instead of exiting.
    /// </summary>
    private bool _pingEnabled = true;

    // --- IP изменился сразу при записи (без ребута) ---
    private string? _pendingIpAfterWrite;

    // --- Сервисы операций ---
    private readonly IDeviceConfigReader _configReader;
    private readonly IDeviceConfigWriter _configWriter;
    private readonly IDeviceRebootService _rebootService;

    // --- Exclusive queue ---
    private readonly Channel<ExclusiveOperation> _exclusiveOperationQueue;
    /// <summary>
    /// Holds the three loop tasks of the current Start so StopAsync can wait for them. They are
    /// null before Start and after Stop.
    /// </summary>
    private Task? _queueProcessorTask;

    // --- Background tasks ---
    private Task? _pingSchedulerTask;
    private Task? _pollingSchedulerTask;
    /// <summary>
    /// A new token source is created on every Start. Its token ends all three loops and is also
    /// linked into each running exclusive operation.
    /// </summary>
    private CancellationTokenSource? _serviceCts;

    // --- Синхронизация доступа к устройству ---
    private readonly SemaphoreSlim _deviceAccessSemaphore = new(1, 1);
    /// <summary>
    /// Serializes StopAsync so that concurrent Stop, Dispose and restart calls do not cancel or
    /// dispose the same token source twice.
    /// </summary>
    private readonly SemaphoreSlim _lifecycleSemaphore = new(1, 1);
    private readonly object _exclusiveGate = new();
    /// <summary>
    /// Types that are queued but not yet picked up, at most one entry per type. The processor
    /// removes a type as soon as it dequeues it, before running it.
    /// </summary>
    private readonly HashSet<DeviceOperationType> _pendingOperations = new();
    private bool _disposed;

    // --- Active operation cancellation ---
    private DeviceOperationType? _activeOperation;
    private CancellationTokenSource? _activeOperationCts;
    /// <summary>
    /// True from SetActiveOperation until the matching ClearActiveOperation. Ping and polling read
    /// it to stay off the device while an exclusive operation waits or runs.
    /// </summary>
    private bool _exclusiveInProgress;

    // --- Public ---
    public Guid DeviceId { get; }
    public DeviceOnlineStatus OnlineStatus { get; private set; }
    public bool PollingActive { get; private set; }
    /// <summary>
    /// True only between Start and Stop, and only while a reboot has not paused pinging.
    /// </summary>
    public bool PingActive => _serviceCts is { IsCancellationRequested: false } && _pingEnabled;
    public bool IsOperationInProgress
    {
        get
        {
            lock (_exclusiveGate)
            {
                return _exclusiveInProgress;
            }
        }
    }
    /// <summary>
    /// Null whenever no exclusive operation is active.
    /// </summary>
    public DeviceOperationType? OperationInProgressType => _activeOperation;

    /// <summary>
    /// ReadParametersAsync queues under ReadConfig, so a parameter read also answers true for
    /// ReadConfig.
    /// </summary>
    public bool IsOperationScheduled(DeviceOperationType operationType)
    {
        lock (_exclusiveGate)
        {
            return _activeOperation == operationType || _pendingOperations.Contains(operationType);
        }
    }

    /// <summary>
    /// Raised synchronously from the background loops and the queue processor, so handlers run on
    /// thread-pool threads. The third argument carries read data, or for IP-change events, the new
    /// address in its DeviceId field.
    /// </summary>
    public event Action<Guid, DeviceEvent, DeviceParameters?>? StatusChanged;

    public bool IsReady => _device.IsReady;

    // --- Construction ---

    public DeviceService(
        ConfigurationEditor.Application.Domain.DeviceAggregate device,
        IAgent<LogMessage> logAgent,
        IDeviceConfigReader configReader,
        IDeviceConfigWriter configWriter,
        IDeviceRebootService rebootService,
        ICsDevWrapper csDevWrapper)
    {
        _device = device;
        _logAgent = logAgent;
        _configReader = configReader;
        _configWriter = configWriter;
        _rebootService = rebootService;
        _csDevWrapper = csDevWrapper;

        DeviceId = device.ComponentUId;

        // The writer is never completed in this class and the channel has no bound, so TryWrite in
        // EnqueueExclusiveOperation always succeeds.
        _exclusiveOperationQueue = Channel.CreateUnbounded<ExclusiveOperation>();
    }

    // --- Lifecycle ---

    public void Start()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Stopping first makes Start a restart. The old loops are cancelled and awaited, and the
        // status reset, before a new token source is created.
        Stop();

        _pingEnabled = true;
        _serviceCts = new CancellationTokenSource();
        // ReadAllAsync throws when this token is cancelled, so StopAsync ends the processor even
        // while it is waiting for an empty queue.
        _queueProcessorTask = Task.Run(() => ProcessExclusiveOperationQueueAsync(_serviceCts.Token));
        _pingSchedulerTask = Task.Run(() => PingSchedulerAsync(_serviceCts.Token));
        _pollingSchedulerTask = Task.Run(() => PollingSchedulerAsync(_serviceCts.Token));
    }

    public void Stop()
    {
        // Blocks the calling thread until StopAsync finishes, for up to the stop timeout plus
        // whatever cancellation takes.
        StopAsync().GetAwaiter().GetResult();
    }

    public async Task StopAsync()
    {
        await _lifecycleSemaphore.WaitAsync().ConfigureAwait(false);
        try
        {
            PollingActive = false;
            _pingEnabled = false;
            // The active operation is cancelled through its own linked source before the service
            // token, so it starts unwinding even if it is still waiting for the device.
            CancelCurrentOperation();
            _serviceCts?.Cancel();

            // If Stop runs before any Start, the array is empty and the wait is skipped.
            var activeTasks = new[] { _queueProcessorTask, _pingSchedulerTask, _pollingSchedulerTask }
                .Where(t => t is not null).Cast<Task>().ToArray();
            try
            {
                if (activeTasks.Length > 0)
                    await Task.WhenAll(activeTasks).WaitAsync(StopTimeout).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
            catch (TimeoutException) { }

            _serviceCts?.Dispose();
            _serviceCts = null;
            _queueProcessorTask = null;
            _pingSchedulerTask = null;
            _pollingSchedulerTask = null;

            // Raises OffLine only on a real change, so repeated Stop calls, or Start after Start,
            // report it once. A paused or errored device also counts as a change.
            if (OnlineStatus != DeviceOnlineStatus.NotDefined)
            {
                OnlineStatus = DeviceOnlineStatus.NotDefined;
                StatusChanged?.Invoke(DeviceId, DeviceEvent.OffLine, null);
            }
        }
        finally
        {
            _lifecycleSemaphore.Release();
        }
    }

    private void PausePing()
    {
        _pingEnabled = false;
        // The status is set without raising StatusChanged. Subscribers only learn of the pause
        // through the RebootStarted event.
        OnlineStatus = DeviceOnlineStatus.Pause;
    }

    private void ResumePing()
    {
        _pingEnabled = true;
    }

    public void Dispose()
    {
        // Синхронный Dispose делегирует в DisposeAsync().AsTask()
        // чтобы разорвать дублирующиеся пути очистки ресурсов
        DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    public async ValueTask DisposeAsync()
    {
        // The first check skips Stop on repeat calls. The second check is needed because another
        // caller may finish disposing while this one awaits StopAsync.
        if (_disposed) return;

        await StopAsync().ConfigureAwait(false);

        if (_disposed) return;

        // Once set, Start throws ObjectDisposedException and the semaphores below can no longer be
        // used.
        _disposed = true;

        while (_exclusiveOperationQueue.Reader.TryRead(out var pending))
            await pending.Execute(new CancellationToken(true));

        _deviceAccessSemaphore.Dispose();
        _lifecycleSemaphore.Dispose();
    }

    private async Task PingSchedulerAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                if (!_pingEnabled)
                {
                    await Task.Delay(TimeSpan.FromSeconds(PingIntervalSeconds), ct);
                    continue;
                }

                // An exclusive operation that holds or waits for the device would make this
                // round's zero-timeout attempt fail anyway, so the loop just waits a shorter
                // interval.
                if (_exclusiveInProgress)
                {
                    await Task.Delay(TimeSpan.FromSeconds(ExtraOperationWaitSeconds), ct);
                    continue;
                }

                // Пропускаем Ping если устройство занято Polling или ExclusiveQueue
                if (await _deviceAccessSemaphore.WaitAsync(0, ct))
                {
                    try
                    {
                        await CheckDeviceOnlineAsync(ct);
                    }
                    finally
                    {
                        _deviceAccessSemaphore.Release();
                    }
                }

                // The interval is waited whether or not the semaphore was free, so a skipped round
                // is simply retried 10 seconds later.
                await Task.Delay(TimeSpan.FromSeconds(PingIntervalSeconds), ct);
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                // The error is logged and the loop goes on, so one bad check does not end pinging
                // for the device.
                await _logAgent.Send(new LogMessage(
                    $"Ping scheduler error for {DeviceId}: {ex.Message}"));
            }
        }
    }

    private async Task PollingSchedulerAsync(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(PollingIntervalSeconds), ct);

                // Polling stays off until StartPolling is called. StopAsync clears the flag, so it
                // must be switched on again after each Start.
                if (!PollingActive) continue;

                if (_exclusiveInProgress) continue;

                // Polling пропускает цикл если устройство занято Ping или ExclusiveQueue
                if (await _deviceAccessSemaphore.WaitAsync(0, ct))
                {
                    try
                    {
                        // The result is discarded here; successful data reaches subscribers only
                        // through the PollingFinished event.
                        await ReadRuntimeParametersInternalAsync(ct);
                    }
                    finally
                    {
                        _deviceAccessSemaphore.Release();
                    }
                }
            }
            catch (OperationCanceledException) { break; }
            catch (Exception ex)
            {
                await _logAgent.Send(new LogMessage(
                    $"Polling scheduler error for {DeviceId}: {ex.Message}"));
            }
        }
    }

    // --- Queue processor ---

    private async Task ProcessExclusiveOperationQueueAsync(CancellationToken ct)
    {
        // A single consumer reads the queue in arrival order, which is what makes exclusive
        // operations run strictly one after another.
        await foreach (var operation in _exclusiveOperationQueue.Reader.ReadAllAsync(ct))
        {
            lock (_exclusiveGate)
            {
                // The type is removed before the operation runs, so a new request of the same type
                // made during the run is queued again rather than dropped.
                _pendingOperations.Remove(operation.Type);
            }

            CancellationTokenSource? linkedCts = null;
            try
            {
                // The operation stops when either its caller's token or the service token is
                // cancelled.
                linkedCts = CancellationTokenSource.CreateLinkedTokenSource(operation.CancellationToken, ct);
                // The operation is marked active before waiting for the device, so ping and
                // polling stop starting new rounds while an in-flight one finishes.
                SetActiveOperation(operation.Type, linkedCts);

                // Ждём доступ к устройству
                try
                {
                    await _deviceAccessSemaphore.WaitAsync(linkedCts.Token);
                }
                catch (OperationCanceledException)
                {
                    await operation.Execute(linkedCts.Token);
                    throw;
                }

                try
                {
                    await operation.Execute(linkedCts.Token);
                }
                finally
                {
                    _deviceAccessSemaphore.Release();
                }
            }
            catch (OperationCanceledException) { /* не ошибка */ }
            catch (Exception ex)
            {
                await _logAgent.Send(new LogMessage(
                    $"Exclusive operation {operation.Type} failed for {DeviceId}: {ex.Message}"));
            }
            finally
            {
                if (linkedCts is not null)
                {
                    // Passing its own source lets ClearActiveOperation ignore the call if the
                    // active slot already belongs to a different operation.
                    ClearActiveOperation(linkedCts);
                    linkedCts.Dispose();
                }
            }
        }
    }

    // ======================================================================
    //  Публичные методы (exclusive queue)
    // ======================================================================

    public async Task<(OperationResult, DeviceParameters?)> LoadConfigAsync(CancellationToken ct = default)
    {
        // Exclusive через очередь
        var tcs = new TaskCompletionSource<(OperationResult, DeviceParameters?)>();
        // The returned task completes only when the queue processor reaches this operation and the
        // internal method returns. The internal method turns its own errors into an
        // OperationResult rather than throwing.
        EnqueueExclusiveOperation(new ExclusiveOperation(
            DeviceOperationType.LoadConfig,
            async (token) =>
            {
                var result = token.IsCancellationRequested
                    ? (OperationResult.Cancelled, (DeviceParameters?)null)
                    : await LoadConfigInternalAsync(token);
                tcs.SetResult(result);
            },
            ct));

        return await tcs.Task;
    }

    public async Task<(OperationResult, DeviceParameters?)> ReadConfigAsync(CancellationToken ct = default)
    {
        var tcs = new TaskCompletionSource<(OperationResult, DeviceParameters?)>();
        EnqueueExclusiveOperation(new ExclusiveOperation(
            DeviceOperationType.ReadConfig,
            async (token) =>
            {
                var result = token.IsCancellationRequested
                    ? (OperationResult.Cancelled, (DeviceParameters?)null)
                    : await ReadConfigInternalAsync(token);
                tcs.SetResult(result);
            },
            ct));

        return await tcs.Task;
    }

    public async Task<(OperationResult, DeviceParameters?)> ReadParametersAsync(
        List<Parameter> parameters, CancellationToken ct = default)
    {
        var tcs = new TaskCompletionSource<(OperationResult, DeviceParameters?)>();
        // Queued under the ReadConfig type, so it shares one pending slot and active-operation
        // cancellation with ReadConfigAsync.
        EnqueueExclusiveOperation(new ExclusiveOperation(
            DeviceOperationType.ReadConfig,
            async (token) =>
            {
                var result = token.IsCancellationRequested
                    ? (OperationResult.Cancelled, (DeviceParameters?)null)
                    : await ReadParametersInternalAsync(parameters, token);
                tcs.SetResult(result);
            },
            ct));

        return await tcs.Task;
    }

    public async Task<OperationResult> WriteConfigAsync(
        List<Parameter> parameters, CancellationToken ct = default)
    {
        var tcs = new TaskCompletionSource<OperationResult>();
        EnqueueExclusiveOperation(new ExclusiveOperation(
            DeviceOperationType.WriteConfig,
            async (token) =>
            {
                var result = token.IsCancellationRequested
                    ? OperationResult.Cancelled
                    : await WriteConfigInternalAsync(parameters, token);
                tcs.SetResult(result);
            },
            ct));

        return await tcs.Task;
    }

    public async Task<OperationResult> RebootAsync(CancellationToken ct = default)
    {
        var tcs = new TaskCompletionSource<OperationResult>();
        EnqueueExclusiveOperation(new ExclusiveOperation(
            DeviceOperationType.Reboot,
            async (token) =>
            {
                var result = token.IsCancellationRequested
                    ? OperationResult.Cancelled
                    : await RebootInternalAsync(token);
                tcs.SetResult(result);
            },
            ct));

        return await tcs.Task;
    }

    // ======================================================================
    //  Вспомогательные методы
    // ======================================================================

    public void CancelCurrentOperation()
    {
        CancellationTokenSource? cts = null;
        lock (_exclusiveGate)
        {
            // Only a running operation is cancelled; operations still waiting in the queue are
            // left alone.
            if (_exclusiveInProgress && _activeOperationCts is not null)
            {
                cts = _activeOperationCts;
            }
        }
        // Cancel runs outside the lock so that callbacks registered on the token cannot run while
        // _exclusiveGate is held.
        if (cts is not null && !cts.IsCancellationRequested)
            cts.Cancel();
    }

    public void StartPolling() => PollingActive = true;

    public void StopPolling() => PollingActive = false;

    // --- Internal exclusive operations ---

    private async Task<(OperationResult result, DeviceParameters? loadedConfig)> LoadConfigInternalAsync(CancellationToken ct)
    {
        StatusChanged?.Invoke(DeviceId, DeviceEvent.ConfigLoadStarted, null);

        try
        {
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(OperationTimeoutSeconds));
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

            // Uses the same reader call as ReadConfigInternalAsync and differs only in the events
            // it raises. A null result means failure.
            var loaded = await _configReader.ReadConfigAsync(_device, linkedCts.Token);
            var success = loaded is not null;
            var evt = success ? DeviceEvent.ConfigLoadFinished : DeviceEvent.ConfigLoadFailed;
            StatusChanged?.Invoke(DeviceId, evt, loaded);
            return (success ? OperationResult.Success : OperationResult.Failure, loaded);
        }
        catch (OperationCanceledException)
        {
            StatusChanged?.Invoke(DeviceId, DeviceEvent.ConfigLoadFailed, null);
            return (OperationResult.Cancelled, null);
        }
        catch (Exception ex)
        {
            await _logAgent.Send(new LogMessage(
                $"Initial config load failed for {DeviceId}: {ex.Message}"));
            StatusChanged?.Invoke(DeviceId, DeviceEvent.ConfigLoadFailed, null);
            return (OperationResult.Failure, null);
        }
    }

    private async Task<(OperationResult result, DeviceParameters? data)> ReadConfigInternalAsync(CancellationToken ct)
    {
        StatusChanged?.Invoke(DeviceId, DeviceEvent.ReadStarted, null);

        try
        {
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(OperationTimeoutSeconds));
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

            var data = await _configReader.ReadConfigAsync(_device, linkedCts.Token);
            var success = data is not null;
            // ReadFinished is raised for both outcomes, so subscribers tell success from failure
            // by whether the data argument is null.
            StatusChanged?.Invoke(DeviceId, DeviceEvent.ReadFinished, data);
            return (success ? OperationResult.Success : OperationResult.Failure, data);
        }
        catch (OperationCanceledException)
        {
            StatusChanged?.Invoke(DeviceId, DeviceEvent.ReadCancelled, null);
            return (OperationResult.Cancelled, null);
        }
        catch (Exception ex)
        {
            await _logAgent.Send(new LogMessage($"Read config failed for {DeviceId}: {ex.Message}"));
            StatusChanged?.Invoke(DeviceId, DeviceEvent.ReadFinished, null);
            return (OperationResult.Failure, null);
        }
    }

    private async Task<(OperationResult result, DeviceParameters? data)> ReadParametersInternalAsync(
        List<Parameter> parameters, CancellationToken ct)
    {
        StatusChanged?.Invoke(DeviceId, DeviceEvent.ReadStarted, null);

        try
        {
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(OperationTimeoutSeconds));
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

            var data = await _configReader.ReadParametersAsync(_device, parameters, linkedCts.Token);
            var success = data is not null;
            StatusChanged?.Invoke(DeviceId, DeviceEvent.ReadFinished, data);
            return (success ? OperationResult.Success : OperationResult.Failure, data);
        }
        catch (OperationCanceledException)
        {
            StatusChanged?.Invoke(DeviceId, DeviceEvent.ReadCancelled, null);
            return (OperationResult.Cancelled, null);
        }
        catch (Exception ex)
        {
            await _logAgent.Send(new LogMessage($"Read config failed for {DeviceId}: {ex.Message}"));
            StatusChanged?.Invoke(DeviceId, DeviceEvent.ReadFinished, null);
            return (OperationResult.Failure, null);
        }
    }

    private async Task<(OperationResult result, DeviceParameters? data)> ReadRuntimeParametersInternalAsync(CancellationToken ct)
    {
        try
        {
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(OperationTimeoutSeconds));
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

            // Polling reads the whole configuration each time. It raises PollingFinished only when
            // data arrives and stays silent on failure or cancellation.
            var data = await _configReader.ReadConfigAsync(_device, linkedCts.Token);
            var success = data is not null;
            if (data is not null)
                StatusChanged?.Invoke(DeviceId, DeviceEvent.PollingFinished, data);
            return (success ? OperationResult.Success : OperationResult.Failure, data);
        }
        catch (OperationCanceledException)
        {
            return (OperationResult.Cancelled, null);
        }
        catch (Exception ex)
        {
            await _logAgent.Send(new LogMessage($"Read runtime failed for {DeviceId}: {ex.Message}"));
            return (OperationResult.Failure, null);
        }
    }

    private async Task<OperationResult> WriteConfigInternalAsync(
        List<Parameter> parameters, CancellationToken ct)
    {
        StatusChanged?.Invoke(DeviceId, DeviceEvent.WriteStarted, null);

        try
        {
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(OperationTimeoutSeconds));
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

            // Обнаружение IP для TCP
            string? prepareNewIp = null;
            // An address change is tracked only for TCP devices. If the prepared value is empty or
            // equals the current address, ignoring case, nothing is recorded.
            if (_device.ConnectionType == ConnectionType.TCP)
            {
                var ipParam = parameters.OfType<IpAddressParameter>().FirstOrDefault();
                var prepareValue = ipParam?.PreparedValue?.ToString();
                if (!string.IsNullOrEmpty(prepareValue) &&
                    !prepareValue.Equals(_device.IpAddress, StringComparison.OrdinalIgnoreCase))
                {
                    prepareNewIp = prepareValue;
                }
            }

            var success = await _configWriter.WriteConfigAsync(_device, parameters, linkedCts.Token);

            if (success && prepareNewIp is not null)
            {
                // Recorded only after a successful write. CheckDeviceOnlineAsync then tries this
                // address whenever the old one stops answering.
                _pendingIpAfterWrite = prepareNewIp;
                await _logAgent.Send(new LogMessage(
                    $"Device {DeviceId}: записан новый IP {prepareNewIp}, ожидаем применения"));
            }
            // WriteFinished is raised on both success and failure; the outcome is in the return
            // value.
            StatusChanged?.Invoke(DeviceId, DeviceEvent.WriteFinished, null);
            return success ? OperationResult.Success : OperationResult.Failure;
        }
        catch (OperationCanceledException)
        {
            StatusChanged?.Invoke(DeviceId, DeviceEvent.WriteCancelled, null);
            return OperationResult.Cancelled;
        }
        catch (Exception ex)
        {
            await _logAgent.Send(new LogMessage(
                $"Write config failed for {DeviceId}: {ex.Message}"));
            StatusChanged?.Invoke(DeviceId, DeviceEvent.WriteFinished, null);
            return OperationResult.Failure;
        }
    }

    private async Task<OperationResult> RebootInternalAsync(CancellationToken ct)
    {
        StatusChanged?.Invoke(DeviceId, DeviceEvent.RebootStarted, null);

        try
        {
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(OperationTimeoutSeconds));
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

            // Pinging is paused so the expected silence during the reboot is not counted as
            // connection failures.
            PausePing();

            try
            {
                linkedCts.Token.ThrowIfCancellationRequested();

                // Both values are read before the reboot because the reboot may apply the pending
                // address.
                var willIpChange = _device.WillIpChangeOnReboot();
                var pendingIp = _device.GetPendingIpAddress();

                if (willIpChange)
                {
                    var debug = $"[{DateTime.Now:HH:mm:ss.fff}][Reboot] IP will change: {_device.IpAddress} to {pendingIp}";
                    await _logAgent.Send(new LogMessage(debug));
                    // The reboot reports the address change itself, so the address left by a write
                    // is dropped to keep the ping check from announcing it a second time.
                    _pendingIpAfterWrite = null;
                }

                linkedCts.Token.ThrowIfCancellationRequested();

                var success = await _rebootService.RebootAsync(_device, linkedCts.Token);
                if (!success)
                {
                    ResumePing();
                    StatusChanged?.Invoke(DeviceId, DeviceEvent.RebootFinished, null);
                    return OperationResult.Failure;
                }

                linkedCts.Token.ThrowIfCancellationRequested();

                if (willIpChange)
                {
                    await _logAgent.Send(new LogMessage(
                        $"Device {DeviceId} IP updated to {pendingIp}"));
                    StatusChanged?.Invoke(DeviceId, DeviceEvent.IpAddressChangedDuringReboot,
                        new DeviceParameters { DeviceId = pendingIp });
                }

                // A cancellation during this delay goes to the inner catch. That handler resumes
                // pinging and rethrows, and the outer catch returns Cancelled.
                await Task.Delay(TimeSpan.FromSeconds(RebootDelaySeconds), linkedCts.Token);

                ResumePing();
                StatusChanged?.Invoke(DeviceId, DeviceEvent.RebootFinished, null);
                return OperationResult.Success;
            }
            catch
            {
                // При отмене reboot — возобновить ping
                ResumePing();
                throw;
            }
        }
        catch (OperationCanceledException)
        {
            // A cancelled reboot raises no RebootFinished event.
            return OperationResult.Cancelled;
        }
        catch (Exception ex)
        {
            await _logAgent.Send(new LogMessage(
                $"Reboot failed for {DeviceId}: {ex.Message}"));
            StatusChanged?.Invoke(DeviceId, DeviceEvent.RebootFinished, null);
            return OperationResult.Failure;
        }
    }

    private async Task CheckDeviceOnlineAsync(CancellationToken ct)
    {
        try
        {
            // The checks run on the thread pool. The token only stops a check that has not yet
            // started, and any connection type other than TCP or RTU is treated as offline.
            var isOnline = await Task.Run(() =>
                _device.ConnectionType == ConnectionType.TCP
                    ? _csDevWrapper.IsTcpDeviceOnline(_device.ToNativeTcp())
                    : _device.ConnectionType == ConnectionType.RTU
                      && _csDevWrapper.IsRtuDeviceOnline(_device.ToNativeRtu()), ct);

            if (isOnline)
            {
                // A single successful check clears the whole failure run, so the next outage is
                // counted from zero.
                if (_pingFailuresCount > 0 || _connectionErrorReported)
                {
                    _pingFailuresCount = 0;
                    _connectionErrorReported = false;
                }

                if (OnlineStatus != DeviceOnlineStatus.OnLine)
                {
                    OnlineStatus = DeviceOnlineStatus.OnLine;
                    StatusChanged?.Invoke(DeviceId, DeviceEvent.OnLine, null);
                }
            }
            else
            {
                // IP мог обновиться сразу при записи проверяем новый IP
                if (_pendingIpAfterWrite is not null &&
                    _device.ConnectionType == ConnectionType.TCP)
                {
                    var newIp = _pendingIpAfterWrite;
                    // The device is probed with the pending address in place of the stored one; a
                    // success means the write already took effect.
                    var isNewOnline = await Task.Run(() =>
                        _csDevWrapper.IsTcpDeviceOnline(_device.ToNativeTcpWithIpOverride(newIp)), ct);
                    if (isNewOnline)
                    {
                        _pendingIpAfterWrite = null;
                        _pingFailuresCount = 0;
                        _connectionErrorReported = false;
                        await _logAgent.Send(new LogMessage(
                            $"Device {DeviceId}: IP изменился сразу после записи — теперь {newIp}"));
                        StatusChanged?.Invoke(DeviceId, DeviceEvent.IpAddressChangedAfterWrite, new DeviceParameters { DeviceId = newIp });
                        if (OnlineStatus != DeviceOnlineStatus.OnLine)
                        {
                            OnlineStatus = DeviceOnlineStatus.OnLine;
                            StatusChanged?.Invoke(DeviceId, DeviceEvent.OnLine, null);
                        }
                        // Returning here keeps the old address's failure from being counted.
                        return;
                    }
                }

                // The first failure switches the status to Error and raises ConnectionError. Later
                // failures only count toward the threshold check below.
                _pingFailuresCount++;
                if (OnlineStatus != DeviceOnlineStatus.Error)
                {
                    OnlineStatus = DeviceOnlineStatus.Error;
                    StatusChanged?.Invoke(DeviceId, DeviceEvent.ConnectionError, null);
                }
                TryReportConnectionError();
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Exceptions count toward the threshold but leave OnlineStatus unchanged.
            _pingFailuresCount++;
            await _logAgent.Send(new LogMessage(
                $"Ping failed for {DeviceId}: {ex.Message}"));
            TryReportConnectionError();
        }
    }

    private void TryReportConnectionError()
    {
        if (_pingFailuresCount >= MaxPingFailures && !_connectionErrorReported)
        {
            _connectionErrorReported = true;
            StatusChanged?.Invoke(DeviceId, DeviceEvent.ConnectionError, null);
        }
    }

    // --- Queue operations ---

    private void EnqueueExclusiveOperation(ExclusiveOperation operation)
    {
        CancellationTokenSource? cancelExisting = null;
        bool shouldEnqueue;
        lock (_exclusiveGate)
        {
            // With WriteConfig running and a second WriteConfig requested, the running one is
            // cancelled. The new one is queued, because the running one's type left the pending
            // set when it was dequeued.
            if (_exclusiveInProgress && _activeOperation == operation.Type
                && _activeOperationCts is { IsCancellationRequested: false })
            {
                cancelExisting = _activeOperationCts;
            }

            // A request whose type is already waiting is not queued again, so at most one
            // operation per type waits at a time.
            if (_pendingOperations.Contains(operation.Type))
            {
                shouldEnqueue = false;
            }
            else
            {
                _pendingOperations.Add(operation.Type);
                shouldEnqueue = true;
            }
        }

        // Cancel active same-type operation AFTER releasing gate same pattern as CancelCurrentOperation()
        if (cancelExisting is not null)
            cancelExisting.Cancel();

        if (shouldEnqueue)
            _exclusiveOperationQueue.Writer.TryWrite(operation);
        else
            _ = operation.Execute(new CancellationToken(true));
    }

    private void SetActiveOperation(DeviceOperationType type, CancellationTokenSource cts)
    {
        lock (_exclusiveGate)
        {
            // Set under the gate, together with the type and source, so that IsOperationScheduled
            // and CancelCurrentOperation always see a consistent triple.
            _exclusiveInProgress = true;
            _activeOperation = type;
            _activeOperationCts = cts;
        }
    }

    private void ClearActiveOperation(CancellationTokenSource cts)
    {
        lock (_exclusiveGate)
        {
            // Guards against clearing state that belongs to an operation that became active after
            // this one.
            if (_activeOperationCts != cts)
                return;

            _exclusiveInProgress = false;
            _activeOperation = null;
            _activeOperationCts = null;
        }
    }
}
