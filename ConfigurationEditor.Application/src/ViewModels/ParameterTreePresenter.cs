/*
 * The parameter tree editor of one configurator device (URN
 * configuratorV2:parameter_tree_editor.extension), a tab of the host's document dock over the
 * device controller. It loads the device component when needed (DeviceComponentLoader), follows
 * the device's events (online state, loaded configuration, polled values, operations, IP changes)
 * and offers the device jobs: read all or selected parameters, prepare values (checked by the
 * validation service), write the prepared values, reboot, poll, cancel, connect and disconnect;
 * save writes the component file, revert reloads it; a rename of the component renames the tab.
 * Events of the device service come from other threads: the view marshals Changed to the UI
 * thread, and the tab's title and modified mark are set on the UI thread.
 */
using Avalonia.Threading;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Infrastructure;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConfigurationEditor.Application.ViewModels;

/// <summary>
/// Shows one device component's parameters and looks the device up from the controller by
/// ComponentUId on every access instead of keeping it. Jobs that talk to the device go through Run,
/// which lets one run at a time and turns each outcome into the Status text. Edits to prepared
/// values go through PreparedValuesChanged, which marks the tab modified and broadcasts only when
/// the presence of prepared values flips. The constructor attaches the controller's status and
/// rename handlers and OnClose detaches them. Load is meant to run once after construction; the
/// document factory starts it.
/// </summary>
internal sealed class ParameterTreePresenter : TabDocument
{
    private readonly DeviceController _controller;
    private readonly DeviceComponentLoader _loader;
    private readonly IValidationService _validation;
    /// <summary>
    /// The last known answer of HasPreparedValues, seeded in Load and updated by
    /// PreparedValuesChanged; comparing against it is what limits the broadcast to transitions.
    /// </summary>
    private bool _hadPreparedValues;

    public ParameterTreePresenter(Guid componentUId, DeviceController controller, DeviceComponentLoader loader,
        IValidationService validation)
    {
        _controller = controller;
        _loader = loader;
        _validation = validation;
        ComponentUId = componentUId;
        DocumentUrn = DocumentUrnOf;
        Id = componentUId.ToString();
        Title = "Device parameters";
        // The controller raises both events for every device, so each handler first filters by
        // ComponentUId; both stay attached until OnClose removes them.
        _controller.DeviceStatusChanged += OnDeviceStatusChanged;
        _controller.ComponentRenamed += OnComponentRenamed;
    }

    public static Urn DocumentUrnOf => new(Constants.NamespaceIdentifier, Constants.ParameterTreeResourceName);

    /// <summary>
    /// The tree (catalogues) was replaced: the view rebuilds it.
    /// </summary>
    public event Action? TreeChanged;

    /// <summary>
    /// Values, status or connection state changed: the view refreshes what it shows.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// The device of the component, null until it is loaded.
    /// </summary>
    public DeviceAggregate? Device => _controller.Find(ComponentUId) as DeviceAggregate;

    public string ConnectionState { get; private set; } = "not connected";

    public string Status { get; private set; } = "Loading…";

    public bool IsBusy { get; private set; }

    /// <summary>
    /// A missing device service counts as not polling, because of the comparison with true.
    /// </summary>
    public bool IsPolling => _controller.GetDeviceService(ComponentUId)?.PollingActive == true;

    /// <summary>
    /// Before the device is loaded this is empty; any connection type other than TCP or RTU gets
    /// the offline text.
    /// </summary>
    public string Connection => Device is not { } device
        ? string.Empty
        : device.ConnectionType == ConnectionType.TCP
            ? $"Modbus TCP {device.IpAddress}:{device.Port}"
            : device.ConnectionType == ConnectionType.RTU
                ? $"Modbus RTU {device.SerialPort}, {device.Baud} baud, slave {device.SlaveId}"
                : "offline device (no connection)";

    /// <summary>
    /// Scans every parameter on each call; false also while the device is not loaded.
    /// </summary>
    public bool HasPreparedValues => Device?.Parameters.CollectParameters().Any(p => p.PreparedValue is not null) == true;

    /// <summary>
    /// Loads the device component (asking ProjectTree for its files when it is not loaded yet).
    /// </summary>
    public async Task Load()
    {
        try
        {
            var device = await _loader.Ensure(ComponentUId);
            if (device is null)
            {
                SetStatus("The device of this component is not known and its file was not found.");
                return;
            }

            // Falls back to the factory name when the instance name is null or empty; the title
            // goes through OnUiThread because Load can resume off the UI thread after the await.
            var title = device.InstanceName is { Length: > 0 } name ? name : device.GetFactoryName();
            OnUiThread(() => Title = title);
            // With no device service the status is null and DescribeOnlineStatus gives "not
            // connected".
            ConnectionState = DescribeOnlineStatus(_controller.GetDeviceService(ComponentUId)?.OnlineStatus);
            // Seeds the baseline from what the file held, so a device loaded with prepared values
            // does not broadcast HasPreparedValues again on its first edit.
            _hadPreparedValues = HasPreparedValues;
            SetStatus(device.IncompleteData
                ? "The configuration is read from the device once it is online."
                : $"{device.Parameters.CollectParameters().Count} parameters.");
            TreeChanged?.Invoke();
        }
        catch (Exception exception)
        {
            SetStatus($"The device could not be loaded: {exception.Message}");
        }
    }

    public Task ReadAll() => Run("Reading the configuration…", async () =>
    {
        var (result, data) = await _controller.ReadDeviceConfigAsync(ComponentUId);
        // A Success result with a null payload, or an unloaded device, also ends in the "Reading
        // failed" text with the result's name.
        if (result != OperationResult.Success || data is null || Device is not { } device)
            return $"Reading failed ({result}).";

        if (device.Parameters.Catalogues.Count == 0)
        {
            // Nothing to match the values to yet: the read configuration becomes the device's.
            device.Parameters = data;
            // An empty read keeps IncompleteData true; the new tree is saved to the file at once
            // and the view rebuilds it.
            device.IncompleteData = !data.Catalogues.Any();
            _controller.Save(ComponentUId);
            TreeChanged?.Invoke();
            return $"Read {data.CollectParameters().Count} parameters.";
        }

        // With an existing tree only values are merged, so the tree is not rebuilt and no
        // TreeChanged is raised; the count comes from ApplyDeviceValues.
        return $"Read {ParameterValues.ApplyDeviceValues(device.Parameters, data)} parameters.";
    });

    public Task ReadSelected(IReadOnlyCollection<Parameter> parameters) => Run("Reading the selected parameters…", async () =>
    {
        // An empty selection returns before the device is contacted; Run still shows the text as
        // the status.
        if (parameters.Count == 0)
            return "No parameter is selected.";

        var (result, data) = await _controller.ReadDeviceParametersAsync(ComponentUId, [.. parameters]);
        return result == OperationResult.Success && data is not null && Device is { } device
            ? $"Read {ParameterValues.ApplyDeviceValues(device.Parameters, data, parameters)} parameters."
            : $"Reading failed ({result}).";
    });

    public Task WritePrepared() => Run("Writing the prepared values…", async () =>
    {
        if (Device is not { } device)
            return "The device is not loaded.";

        // The list is built before the write, so the parameters committed afterwards are exactly
        // the ones sent.
        var prepared = device.Parameters.CollectParameters().Where(p => p.PreparedValue is not null).ToList();
        if (prepared.Count == 0)
            return "No value is prepared.";

        var result = await _controller.WriteDeviceParametersAsync(ComponentUId, prepared);
        // On failure nothing is committed or saved.
        if (result != OperationResult.Success)
            return $"Writing failed ({result}); the values stay prepared.";

        // Commit first, then save, so the file holds the written values; PreparedValuesChanged
        // then recomputes the prepared state and broadcasts if it flipped.
        prepared.ForEach(ParameterValues.CommitPrepared);
        _controller.Save(ComponentUId);
        await PreparedValuesChanged();
        return $"Wrote {prepared.Count} parameters.";
    });

    public Task Reboot() => Run("Rebooting the device…", async () =>
    {
        var result = await _controller.RebootDeviceAsync(ComponentUId);
        return result == OperationResult.Success ? "The device was rebooted." : $"Reboot failed ({result}).";
    });

    public async Task TogglePolling()
    {
        // The state is read once so the call made and the status text agree; this does not go
        // through Run, so it works while a job is busy.
        var polling = IsPolling;
        var result = polling ? await _controller.StopPolling(ComponentUId) : await _controller.StartPolling(ComponentUId);
        SetStatus(result == OperationResult.Success
            ? polling ? "Polling stopped." : "Polling started: the values are read every 30 s."
            : $"Polling could not be changed ({result}).");
    }

    public void Cancel()
    {
        // Also bypasses Run and IsBusy so it can reach a running job; that job's own result later
        // replaces the "Cancelling…" text.
        _controller.CancelCurrentOperation(ComponentUId);
        SetStatus("Cancelling…");
    }

    public void Connect()
    {
        _controller.ConnectToDevice(ComponentUId);
        SetStatus("Connecting…");
    }

    public void Disconnect()
    {
        _controller.DisconnectFromDevice(ComponentUId, false);
        // Set directly here rather than waiting for a device event.
        ConnectionState = "disconnected";
        SetStatus("Disconnected.");
    }

    /// <summary>
    /// Checks the text and makes it the parameter's prepared value; the failure text otherwise.
    /// </summary>
    public async Task<string?> Prepare(Parameter parameter, string? text)
    {
        // Only a successful set reaches PreparedValuesChanged. On failure the error and help texts
        // are joined, skipping empty ones: a parameter "Speed" with error "too large" and no help
        // gives "Speed: too large".
        var result = ParameterValues.SetPrepared(parameter, text, _validation);
        if (!result.IsSuccess)
            return string.Join(" ", new[] { $"{parameter.Name}: {result.ErrorMessage}", result.HelpMessage }.Where(s => !string.IsNullOrEmpty(s)));

        await PreparedValuesChanged();
        return null;
    }

    public Task Prepare(EnumParameter parameter, EnumOption option)
    {
        // Enum and bool values need no text check, so these overloads always go on to
        // PreparedValuesChanged.
        ParameterValues.SetPrepared(parameter, option);
        return PreparedValuesChanged();
    }

    public Task Prepare(BoolParameter parameter, bool value)
    {
        ParameterValues.SetPrepared(parameter, value);
        return PreparedValuesChanged();
    }

    public Task ClearPrepared(Parameter parameter)
    {
        ParameterValues.ClearPrepared(parameter);
        return PreparedValuesChanged();
    }

    public override Task Save()
    {
        // The modified mark and "Saved." follow only a true result; on false neither changes and
        // no status is shown.
        if (_controller.Save(ComponentUId))
        {
            OnUiThread(() => IsModified = false);
            SetStatus("Saved.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Reloads the device from its file: unsaved prepared values are dropped.
    /// </summary>
    public async Task Revert()
    {
        try
        {
            // If Rollback throws, the modified mark and tree stay as they were. The order below
            // matters: PreparedValuesChanged sets IsModified to true, and the next step resets it
            // to false; both go through OnUiThread in that order.
            _controller.Rollback(ComponentUId);
            await PreparedValuesChanged();
            OnUiThread(() => IsModified = false);
            SetStatus("Reloaded from the file.");
            TreeChanged?.Invoke();
        }
        catch (Exception exception)
        {
            SetStatus($"The file could not be reloaded: {exception.Message}");
        }
    }

    public override bool OnClose()
    {
        _controller.DeviceStatusChanged -= OnDeviceStatusChanged;
        _controller.ComponentRenamed -= OnComponentRenamed;
        return base.OnClose();
    }

    /// <summary>
    /// The component was renamed in the project: the tab takes its new name.
    /// </summary>
    private void OnComponentRenamed(Guid componentUId)
    {
        // Renames of other components, or while the device is not loaded, are ignored; unlike Load
        // there is no factory-name fallback for an empty instance name.
        if (componentUId != ComponentUId || Device is not { } device)
            return;

        OnUiThread(() => Title = device.InstanceName);
        Changed?.Invoke();
    }

    private async Task PreparedValuesChanged()
    {
        // Every call marks the tab modified, even when the prepared state did not flip.
        OnUiThread(() => IsModified = true);
        var hasPrepared = HasPreparedValues;
        // Example: the first prepared value turns false into true and broadcasts
        // HasPreparedValues; a second one is true to true and sends nothing; clearing the last
        // sends NoPreparedValues.
        if (hasPrepared != _hadPreparedValues)
        {
            _hadPreparedValues = hasPrepared;
            await _controller.BroadcastPreparedValuesChangedAsync(ComponentUId,
                hasPrepared ? PreparedValuesState.HasPreparedValues : PreparedValuesState.NoPreparedValues);
        }

        Changed?.Invoke();
    }

    private async Task Run(string running, Func<Task<string>> operation)
    {
        // A job started while another runs is refused with this text, not queued.
        if (IsBusy)
        {
            SetStatus("Another operation is running.");
            return;
        }

        IsBusy = true;
        SetStatus(running);
        try
        {
            // The returned text becomes the status; an exception becomes the failure text, and
            // IsBusy is cleared in every case so the tab never stays busy.
            SetStatus(await operation());
        }
        catch (Exception exception)
        {
            SetStatus($"The operation failed: {exception.Message}");
        }
        finally
        {
            IsBusy = false;
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Runs on the device service's threads; fields are set directly and Changed is raised once at
    /// the end for every event, including ones no case matches.
    /// </summary>
    private void OnDeviceStatusChanged(Guid deviceId, DeviceEvent deviceEvent, DeviceParameters? data)
    {
        if (deviceId != ComponentUId)
            return;

        switch (deviceEvent)
        {
            case DeviceEvent.OnLine:
                ConnectionState = "online";
                break;
            case DeviceEvent.OffLine:
                ConnectionState = "offline";
                break;
            case DeviceEvent.ConnectionError:
                ConnectionState = "connection error";
                break;
            case DeviceEvent.ConfigLoadStarted:
                Status = "Reading the configuration from the device…";
                break;
            case DeviceEvent.ConfigLoadFinished:
                Status = $"Configuration read: {Device?.Parameters.CollectParameters().Count ?? 0} parameters.";
                TreeChanged?.Invoke();
                break;
            case DeviceEvent.ConfigLoadFailed:
                Status = "The configuration could not be read from the device.";
                break;
            // Values merge only when the event carries data and the device is loaded; otherwise no
            // case matches and only Changed is raised.
            case DeviceEvent.PollingFinished when data is not null && Device is { } device:
                Status = $"Polled at {DateTime.Now:T}: {ParameterValues.ApplyDeviceValues(device.Parameters, data)} values.";
                break;
            case DeviceEvent.RebootStarted:
                ConnectionState = "rebooting";
                break;
            case DeviceEvent.IpAddressChangedAfterWrite:
            case DeviceEvent.IpAddressChangedDuringReboot:
                // The address comes from the data's DeviceId; with no data it shows empty.
                Status = $"The device answers at its new IP address {data?.DeviceId}.";
                break;
        }

        Changed?.Invoke();
    }

    /// <summary>
    /// The tab's own dock properties (title, modified mark) belong to the UI thread.
    /// </summary>
    private static void OnUiThread(Action action)
    {
        // On the UI thread the action runs at once; from other threads it is posted and applies
        // later.
        if (Dispatcher.UIThread.CheckAccess())
            action();
        else
            Dispatcher.UIThread.Post(action);
    }

    private void SetStatus(string status)
    {
        Status = status;
        Changed?.Invoke();
    }

    /// <summary>
    /// Pause shows as "paused"; null and any other status fall to "not connected".
    /// </summary>
    private static string DescribeOnlineStatus(DeviceOnlineStatus? status) => status switch
    {
        DeviceOnlineStatus.OnLine => "online",
        DeviceOnlineStatus.OffLine => "offline",
        DeviceOnlineStatus.Error => "connection error",
        DeviceOnlineStatus.Pause => "paused",
        _ => "not connected"
    };
}
