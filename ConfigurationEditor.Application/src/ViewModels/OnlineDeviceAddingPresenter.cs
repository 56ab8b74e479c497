/*
 * The device adding editor (URN configuratorV2:online_device_adding_editor.extension), a tab of the
 * host's document dock over the device controller. It finds devices with one of the finding
 * strategies (a TCP address range, one TCP address, the USB ports; addresses checked by the
 * validation service), shows each found device with its catalogue template, reads a found device's
 * configuration on request, and adds the chosen devices to the project (AddOnlineDevices: the
 * devices are staged and an add request per device goes to the bus, where ProjectTree makes the
 * components). From the offline catalogue (ExtensionPlugins/ConfigurationEditor/Configurations) or
 * from a program file (.prg) it adds a device that is not connected (AddOfflineDevice).
 */
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Services.DeviceFinding;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.DeviceCommunication;
using EditorModule.MessageSystem;
using UniformResourceName;

namespace ConfigurationEditor.Application.ViewModels;

internal sealed class OnlineDeviceAddingPresenter : TabDocument
{
    private readonly DeviceController _controller;
    private readonly IFindDevicesService _findDevicesService;
    private readonly IGetDeviceConfigService _getDeviceConfigService;
    private readonly IDeviceOfflineInfoService _offlineInfoService;
    private readonly IValidationService _validation;
    private CancellationTokenSource? _search;

    public OnlineDeviceAddingPresenter(Guid componentUId, DeviceController controller, IFindDevicesService findDevicesService,
        IGetDeviceConfigService getDeviceConfigService, IDeviceOfflineInfoService offlineInfoService, IValidationService validation)
    {
        _controller = controller;
        _findDevicesService = findDevicesService;
        _getDeviceConfigService = getDeviceConfigService;
        _offlineInfoService = offlineInfoService;
        _validation = validation;
        ComponentUId = componentUId;
        DocumentUrn = DocumentUrnOf;
        Id = DocumentUrnOf + "/" + componentUId;
        Title = "Add devices";
    }

    public static Urn DocumentUrnOf => new(Constants.NamespaceIdentifier, Constants.OnlineDeviceAddingResourceName);

    /// <summary>
    /// A device found by the last search: what the device told, its catalogue template (null when
    /// the catalogue has none) and the state of its configuration.
    /// </summary>
    public sealed class FoundDevice(DiscoveredDevice discovered, DeviceInfo? template)
    {
        public DiscoveredDevice Discovered { get; } = discovered;

        public DeviceInfo Info => Discovered.Info;

        public DeviceInfo? Template { get; } = template;

        public string Configuration { get; set; } = "configuration not read";

        public string Address => Info.ConnectionType == ConnectionType.TCP ? $"{Info.IpAddress}:{Info.Port}" : Info.SerialPort;

        public override string ToString() =>
            $"{Info.Name}  {Info.FirmwareVersion}  No. {Info.FactoryNumber}  {Info.ConnectionType} {Address}  ({Configuration})";
    }

    /// <summary>
    /// A device of the offline catalogue: its category and the catalogue entry of one version.
    /// </summary>
    public sealed record CatalogueDevice(string Category, DeviceInfo Info)
    {
        public override string ToString() => $"{Category} / {Info.Name} {Info.FirmwareVersion}";
    }

    public event Action? Changed;

    public List<FoundDevice> Found { get; } = [];

    public string Status { get; private set; } = "Choose where to look for devices.";

    public bool IsSearching => _search is not null;

    public Task<string?> SearchTcpRange(string? start, string? end) =>
        Check(("Start address", _validation.ValidateIpAddress(start, "start address")), ("End address", _validation.ValidateIpAddress(end, "end address")))
        ?? Search(new TcpRangeDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService, start!.Trim(), end!.Trim()));

    public Task<string?> SearchTcpAddress(string? address) =>
        Check(("Address", _validation.ValidateIpAddress(address, "address")))
        ?? Search(new TcpSingleDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService, address!.Trim()));

    public Task<string?> SearchUsb() => Search(new UsbDeviceFindingStrategy(_findDevicesService, _getDeviceConfigService));

    public void CancelSearch() => _search?.Cancel();

    /// <summary>
    /// Reads the configuration of a found device; it goes into the project with the device.
    /// </summary>
    public async Task ReadConfiguration(FoundDevice device)
    {
        device.Configuration = "reading configuration…";
        Changed?.Invoke();
        try
        {
            var parameters = await device.Discovered.LoadParametersAsync(CancellationToken.None);
            if (parameters is null)
            {
                device.Configuration = "configuration could not be read";
            }
            else
            {
                device.Info.Parameters = parameters;
                device.Configuration = $"{parameters.Catalogues.Count} catalogues, {parameters.CollectParameters().Count} parameters";
            }
        }
        catch (Exception exception)
        {
            device.Configuration = $"configuration could not be read: {exception.Message}";
        }

        Changed?.Invoke();
    }

    /// <summary>
    /// Adds the chosen found devices to the project; those already in it are left out.
    /// </summary>
    public async Task AddToProject(IReadOnlyCollection<FoundDevice> devices)
    {
        if (devices.Count == 0)
        {
            SetStatus("Choose the devices to add.");
            return;
        }

        try
        {
            var result = await _controller.AddOnlineDevices(devices.Select(d => d.Info));
            SetStatus($"Asked to add {result.Added.Count} device(s) to the project"
                      + (result.AlreadyExisted.Count > 0
                          ? $"; already in the project: {string.Join(", ", result.AlreadyExisted.Select(d => $"{d.Name} No. {d.FactoryNumber}"))}."
                          : "."));
        }
        catch (Exception exception)
        {
            SetStatus($"The devices could not be added: {exception.Message}");
        }
    }

    /// <summary>
    /// The devices of the offline catalogue, category by category.
    /// </summary>
    public IReadOnlyList<CatalogueDevice> ReadCatalogue() =>
        [.. (_offlineInfoService.ReadFileInfo() ?? []).SelectMany(category => category.DeviceNames
            .SelectMany(device => device.DeviceVersions.Select(version => new CatalogueDevice(category.Name, version))))];

    public Task AddFromCatalogue(CatalogueDevice device) => AddOffline(device.Info.PrgFilePath, device.Info.Name);

    public Task AddFromProgramFile(string? path)
    {
        if (!string.IsNullOrWhiteSpace(path) && File.Exists(path.Trim()))
            return AddOffline(path.Trim(), null);

        SetStatus($"No program file {path}.");
        return Task.CompletedTask;
    }

    private async Task AddOffline(string programFile, string? name)
    {
        SetStatus($"Reading {Path.GetFileName(programFile)}…");
        var parameters = await Task.Run(() => _offlineInfoService.ReadDeviceParameters(programFile));
        if (parameters is null)
        {
            SetStatus($"{Path.GetFileName(programFile)} could not be converted to a device configuration.");
            return;
        }

        try
        {
            await _controller.AddOfflineDevice(parameters, name);
            SetStatus($"Asked to add the offline device {name ?? parameters.DeviceName} to the project.");
        }
        catch (Exception exception)
        {
            SetStatus($"The device could not be added: {exception.Message}");
        }
    }

    private async Task<string?> Search(IDeviceFindingStrategy strategy)
    {
        if (_search is not null)
            return "A search is running.";

        using var search = new CancellationTokenSource();
        _search = search;
        Found.Clear();
        SetStatus("Searching…");
        try
        {
            await foreach (var discovered in strategy.SearchAsync(search.Token))
            {
                Found.Add(new FoundDevice(discovered, Template(discovered.Info)));
                SetStatus($"Searching… {Found.Count} device(s) found.");
            }

            SetStatus($"{Found.Count} device(s) found.");
        }
        catch (OperationCanceledException)
        {
            SetStatus($"Search cancelled; {Found.Count} device(s) found.");
        }
        catch (Exception exception)
        {
            SetStatus($"The search failed: {exception.Message}");
        }
        finally
        {
            _search = null;
            Changed?.Invoke();
        }

        return null;
    }

    private DeviceInfo? Template(DeviceInfo found)
    {
        try
        {
            return _controller.GetDeviceTemplate(found);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Null when every check passed, else the failure texts (the search does not start).
    /// </summary>
    private static Task<string?>? Check(params (string Label, Helpers.ParameterValidationResult Result)[] results) =>
        results.Where(r => !r.Result.IsSuccess).Select(r => $"{r.Label}: {r.Result.ErrorMessage}.").ToList() is { Count: > 0 } errors
            ? Task.FromResult<string?>(string.Join(" ", errors))
            : null;

    private void SetStatus(string status)
    {
        Status = status;
        Changed?.Invoke();
    }
}
