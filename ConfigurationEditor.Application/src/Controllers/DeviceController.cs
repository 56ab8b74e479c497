/*
 * Connects project devices to live device services: discovered devices are staged in memory
 * storage, turned into project components, registered with the device service coordinator, and
 * updated from its status events. AddOfflineDevice and AddOnlineDevices stage a device marked
 * incomplete under a random key and broadcast an add-device request with its factory name. Create
 * then finds that staged device by component name, copies it into the new aggregate and deletes
 * the staged entry. CreateComponent registers the result with the coordinator, whose events pass
 * through OnDeviceStatusChanged, which updates and saves the aggregate before re-raising them.
 * Reads, writes, polling and reboot are passed to the coordinator.
 */
using ConfigurationEditor.Application.Contracts;
using ConfigurationEditor.Application.DeviceCache;
using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.Application.Helpers;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.Application.Services.DeviceManaging;
using ConfigurationEditor.Application.Services.DeviceOfflineInfo;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.CommandResults;
using System.Collections.Frozen;
using System.Diagnostics.Contracts;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ConfigurationEditor.Application.Controllers;

/// <summary>
/// Each device exists both as a project aggregate, reached through Find and Save, and as a device
/// service in the coordinator under the same id, so add, open, remove and reset act on both.
/// </summary>
internal class DeviceController : DomainControllerBase
{
    protected readonly IEventBroadcastService _eventBroadcastService;
    protected readonly IMemoryStorage _memoryStorage;
    protected readonly IDeviceServiceCoordinator _coordinatorService;
    private readonly IDeviceOfflineInfoService _offlineService;
    private readonly JsonSerializerOptions _tagMapJsonOptions;

    /// <summary>
    /// Re-raised after OnDeviceStatusChanged has updated and saved the aggregate, so subscribers
    /// see those changes already applied.
    /// </summary>
    public event Action<Guid, DeviceEvent, DeviceParameters?>? DeviceStatusChanged;

    public DeviceController(
        IRepository repository,
        IMemoryStorage memoryStorage,
        IDeviceServiceCoordinator onlineService,
        IDeviceOfflineInfoService offlineService,
        IEventBroadcastService eventBroadcastService) : base(repository)
    {
        _eventBroadcastService = eventBroadcastService;
        _memoryStorage = memoryStorage;
        _coordinatorService = onlineService;
        _offlineService = offlineService;
        _coordinatorService.DeviceStatusChanged += (id, deviceEvent, deviceData) =>
        {
            OnDeviceStatusChanged(id, deviceEvent, deviceData);
        };

        // The tag map JSON keeps property names exactly as declared, writes every property, is not
        // indented, and leaves non-ASCII characters in names unescaped.
        _tagMapJsonOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = false,
            DefaultIgnoreCondition = JsonIgnoreCondition.Never,
            WriteIndented = false
        };
    }

    public override Type ControllerType => typeof(DeviceController);

    /// <summary>
    /// The broadcasts and the config load started here are not awaited, so this handler returns at
    /// once and does not observe their results or errors.
    /// </summary>
    private void OnDeviceStatusChanged(Guid componentId, DeviceEvent deviceEvent, DeviceParameters? deviceData)
    {
        switch (deviceEvent)
        {
            case DeviceEvent.OnLine:
                // A device still marked incomplete gets a config load when it comes online, unless
                // one is already scheduled. With no device service the check does not yield true,
                // so the load starts as well.
                if (Find(componentId) is DeviceAggregate d && d.IncompleteData)
                {
                    // если данные об устройстве неполные, пробуем загрузить полный снэпшот с устройства
                    if (GetDeviceService(componentId)?.IsOperationScheduled(Services.DeviceOperations.DeviceOperationType.LoadConfig) != true)
                    {
                        _ = LoadDeviceConfigAsync(componentId);
                    }
                }
                _ = BroadcastDeviceOnlineAsync(componentId);
                break;
            case DeviceEvent.OffLine:
                _ = BroadcastDeviceOfflineAsync(componentId);
                break;
            case DeviceEvent.ConfigLoadFinished:
                if (Find(componentId) is DeviceAggregate d1)
                {
                    // A null payload still resets the parameters to an empty set. The device stays
                    // incomplete when the payload is null or has zero catalogues, so the next
                    // OnLine event starts another load.
                    d1.Parameters = deviceData ?? new DeviceParameters();
                    d1.IncompleteData = deviceData == null || !deviceData.Catalogues.Any();
                    Save(componentId); // сохранение устройства в проекте
                }
                break;
            case DeviceEvent.IpAddressChangedAfterWrite:
            case DeviceEvent.IpAddressChangedDuringReboot:
                // Both IP-change events carry the new address in the payload's DeviceId field; a
                // null payload or an empty id leaves the stored address unchanged.
                if (deviceData != null && !string.IsNullOrEmpty(deviceData.DeviceId))
                {
                    if (Find(componentId) is DeviceAggregate d2)
                    {
                        d2.IpAddress = deviceData.DeviceId;
                        Save(componentId); // сохранение нового IP-адреса устройства
                    }
                }
                break;
            case DeviceEvent.ConnectionError:
                // The coordinator's payload is ignored here and no message text is sent with the
                // error.
                _ = _eventBroadcastService.BroadcastDeviceConnectionErrorAsync(componentId, null);
                break;
            default:
                break;
        }
        DeviceStatusChanged?.Invoke(componentId, deviceEvent, deviceData); // ретранслируем событие дальше
    }

    /// <summary>
    /// Throws when no staged device matches the component name. The staged entry is deleted once
    /// copied, so it cannot be matched again.
    /// </summary>
    protected override IAggregate Create(Guid componentUid, string componentName, string componentPath)
    {
        DeviceAggregate aggregate = FindTemporaryDevice(componentName);
        if (aggregate == null) throw new InvalidOperationException("Не найдено временно созданное устройство");

        DeviceAggregate newAggregate = new(componentUid, componentName, componentPath, this.GetType());
        newAggregate.FillFromAggregate(aggregate);
        // The staged entry's key is looked up by reference because it was saved under a random
        // Guid that the aggregate does not keep.
        _memoryStorage.Delete(_memoryStorage.FindByAggregate(aggregate).Value);

        return newAggregate;
    }

    /// <summary>
    /// Найти во временном хранилище добавленное устройство с указанным именем
    /// </summary>
    private DeviceAggregate FindTemporaryDevice(string componentName)
    {
        // Staged devices are those still incomplete with an empty ComponentUId. A ready one is
        // preferred; otherwise the first match in storage order is taken.
        IEnumerable<DeviceAggregate> temporaryDevices = _memoryStorage.GetAll().OfType<DeviceAggregate>().Where(
            d => d.IncompleteData && d.ComponentUId == Guid.Empty && CompareDeviceName(componentName, d.GetFactoryName()));

        return temporaryDevices.FirstOrDefault(d => d.IsReady) ?? temporaryDevices.FirstOrDefault();
    }

    /// <summary>
    /// Matches when the component name equals the factory name, or is the factory name plus an
    /// underscore and an integer, compared ordinally. For factory name "ABC", "ABC" and "ABC_2"
    /// match, while "ABC_", "ABC2", "abc" and "ABC_x" do not.
    /// </summary>
    private bool CompareDeviceName(string componentName, string deviceName)
    {
        if (string.IsNullOrEmpty(deviceName)) return false;
        if (!componentName.StartsWith(deviceName, StringComparison.Ordinal)) return false;
        var rest = componentName.AsSpan(deviceName.Length);
        if (rest.Length == 0) return true;
        if (rest.Length > 1 && rest[0] == '_')
        {
            return int.TryParse(rest[1..], out _);
        }
        return false;
    }

    /// <summary>
    /// If no DeviceAggregate exists under the id after the base call, a copy of the base result
    /// marked IsFailure is returned and the coordinator is not told.
    /// </summary>
    protected override AddNewDeviceResult CreateComponent(Guid componentUId, string componentName, string componentPath)
    {
        AddNewDeviceResult result = base.CreateComponent(componentUId, componentName, componentPath);

        // в базовом Create уже создан новый DeviceAggregate, пополняем его информацией по устройству из временного хранилища
        if (Find(componentUId) is not DeviceAggregate aggregate) 
            return new AddNewDeviceResult()
            {
                CorrelationId = result.CorrelationId,
                DeviceUrn = result.DeviceUrn,
                FactoryName = result.FactoryName,
                FileNames = result.FileNames,
                IsFailure = true
            };

        // Set from the parameters alone, whatever flag the staged device carried: the device is
        // incomplete exactly when it has no catalogues.
        aggregate.IncompleteData = !aggregate.Parameters.Catalogues.Any();
        _coordinatorService.AddDevice(aggregate);

        return result;
    }

    public override void Remove(Guid componentId)
    {
        _coordinatorService.RemoveDevice(componentId);
        base.Remove(componentId);
    }

    /// <summary>
    /// Throws if no aggregate exists under the command's CorrelationId. Otherwise the device is
    /// registered and a connection starts at once, using the aggregate's own ComponentUId.
    /// </summary>
    public override void Open(OpenDeviceFromFileCommand command)
    {
        base.Open(command);

        var device = Find(command.CorrelationId) ?? throw new InvalidOperationException("Не найдено временно созданное устройство");

        _coordinatorService.RegisterDevice(device);
        _coordinatorService.ConnectDevice(device.ComponentUId);
    }

    public override void Reset()
    {
        base.Reset();
        _coordinatorService.Reset();
    }

    /// <summary>
    /// Collects every parameter with some access rights into the tag map. Returns an empty string
    /// for a non-device id, when no parameter qualifies, or when any step throws, because result is
    /// assigned only by a successful serialization.
    /// </summary>
    public override string GetTagMapQuery(Guid componentId)
    {
        string result = string.Empty;
        if (Find(componentId) is not DeviceAggregate aggregate) return result;

        TagMapInfo t = new TagMapInfo();
        try
        {
            IReadOnlyList<Parameter> p = aggregate.Parameters.CollectParameters();
            foreach (var param in p)
            {
                if (param.AccessRights == AccessRights.None) continue;

                var tagInfo = new TagMapInfo.TagInfo
                {
                    Name = param.Name,
                    AccessRights = TagMapInfo.TagInfo.AccessRightsToString(param.AccessRights),
                    ModbusDesc = new TagMapInfo.ModbusDesc
                    {
                        Addr = param.ModbusInfo.Address,
                        SizeBytes = param.ModbusInfo.SizeBytes,
                    },
                    Type = TagMapInfo.TagInfo.ParamTypeToString(param),
                    Optional = false
                };
                t.Parameters.Add(tagInfo);
            }
            if (t.Parameters.Count > 0)
            {
                result = JsonSerializer.Serialize(t, _tagMapJsonOptions);
            }
        }
        catch (Exception) { }

        return result;
    }

    /// <summary>
    /// Создать и добавить в кэш временного хранилища устройство, найденное в оффлайне
    /// </summary>
    public async Task AddOfflineDevice(DeviceParameters devParam, string? deviceName = null)
    {
        DeviceAggregate deviceAggregate = new DeviceAggregate(this.GetType());
        deviceAggregate.FillWithDeviceParameters(devParam);

        if (!string.IsNullOrEmpty(deviceName))
        {
            // переименовываем устройство и меням по нему информацию, если оно было выбрано из каталога оффлайн
            deviceAggregate.Name = deviceName;
            // Only the algorithm's name is replaced; its group, number and version stay.
            deviceAggregate.Algorithm = new DeviceAlgorithm(deviceName, deviceAggregate.Algorithm.Group, deviceAggregate.Algorithm.Number, deviceAggregate.Algorithm.Version);
        }

        // Required, because FindTemporaryDevice picks only staged devices marked incomplete.
        deviceAggregate.IncompleteData = true;
        // The random key is not kept; Create finds this entry by name and by reference instead.
        _memoryStorage.Save(Guid.NewGuid(), deviceAggregate);

        // Create can find this device only if the component name it receives is this factory name,
        // either exactly or with an underscore and integer suffix.
        string factoryName = deviceAggregate.GetFactoryName();
        // отправляем запрос на добавление устройства в проект
        await BroadcastAddDeviceRequestAsync(factoryName);
    }

    /// <summary>
    /// Создать и добавить в кэш временного хранилища устройство, найденное в онлайне
    /// </summary>
    private async Task AddOnlineDevice(DeviceInfo deviceInfo)
    {
        DeviceAggregate deviceAggregate = new(GetType());
        deviceAggregate.FillWithDeviceInfo(deviceInfo);
        deviceAggregate.IncompleteData = true;

        _memoryStorage.Save(Guid.NewGuid(), deviceAggregate);

        string factoryName = deviceAggregate.GetFactoryName();
        // отправляем запрос на добавление устройства в проект
        await BroadcastAddDeviceRequestAsync(factoryName);
    }

    /// <summary>
    /// Получить множество заводских номеров всех устройств проекта (добавленных и во временном хранилище)
    /// нужно для поиска среди найденнных заводских номеров уже существующих в проекте
    /// </summary>
    public IReadOnlySet<string> GetExistingFactoryNumbers()
    {
        // Reads memory storage, casting every entry to DeviceAggregate, and the devices in the
        // repository. The set uses default case-sensitive equality, unlike FindDevice, which ignores case.
        return _memoryStorage.GetAll()
            .Cast<DeviceAggregate>()
            .ToList()
            .Select(x => x.FactoryNumber)
            .Concat(_repository.GetAll().OfType<DeviceAggregate>().Select(x => x.FactoryNumber))
            .ToHashSet();
    }

    /// <summary>
    /// Создать и добавить в кэш временного хранилища список устройств, найденных в онлайне
    /// </summary>
    public async Task<AddDevicesResult> AddOnlineDevices(IEnumerable<DeviceInfo> deviceInfoList)
    {
        // Built once before the loop, so two devices with the same factory number in one list are
        // both added.
        IReadOnlySet<string> existingFactoryNumbers = GetExistingFactoryNumbers();

        List<DeviceInfo> added = [];
        List<DeviceInfo> alreadyExisted = [];

        foreach (var deviceInfo in deviceInfoList)
        {
            if (existingFactoryNumbers.Contains(deviceInfo.FactoryNumber))
            {
                alreadyExisted.Add(deviceInfo);
                continue;
            }

            // Awaited one by one, so the add requests are broadcast in list order.
            await AddOnlineDevice(deviceInfo);
            added.Add(deviceInfo);
        }

        return new AddDevicesResult(added, alreadyExisted);
    }

    public IDeviceService? GetDeviceService(Guid deviceId)
    {
        return _coordinatorService.GetDeviceService(deviceId);
    }

    public void ConnectToDevice(Guid deviceId)
    {
        _coordinatorService.ConnectDevice(deviceId);
    }

    /// <summary>
    /// With resetSerialNumber, the factory and serial numbers are cleared and saved before
    /// disconnecting. An id with no DeviceAggregate goes straight to the disconnect.
    /// </summary>
    public void DisconnectFromDevice(Guid deviceId, bool resetSerialNumber)
    {
        if (resetSerialNumber)
        {
            if (Find(deviceId) is DeviceAggregate aggregate)
            {
                aggregate.FactoryNumber = string.Empty;
                aggregate.Parameters.SerialNumber = string.Empty;
                Save(deviceId);
            }
        }
        _coordinatorService.DisconnectDevice(deviceId);
    }

    public async Task<OperationResult> StartPolling(Guid deviceId)
    {
        return await _coordinatorService.StartPolling(deviceId);
    }

    public async Task<OperationResult> StopPolling(Guid deviceId)
    {
        return await _coordinatorService.StopPolling(deviceId);
    }

    /// <summary>
    /// Config and parameter reads and writes go straight to the coordinator and return its result
    /// unchanged.
    /// </summary>
    public async Task<(OperationResult result, DeviceParameters data)> LoadDeviceConfigAsync(Guid deviceId, CancellationToken ct = default)
    {
        return await _coordinatorService.LoadDeviceConfigAsync(deviceId, ct);
    }

    public async Task<(OperationResult result, DeviceParameters data)> ReadDeviceConfigAsync(Guid deviceId, CancellationToken ct = default)
    {
        return await _coordinatorService.ReadDeviceConfigAsync(deviceId, ct);
    }

    public async Task<(OperationResult result, DeviceParameters data)> ReadDeviceParametersAsync(Guid deviceId, List<Parameter> parameters, CancellationToken ct = default)
    {
        return await _coordinatorService.ReadDeviceParametersAsync(deviceId, parameters, ct);
    }

    public async Task<OperationResult> WriteDeviceParametersAsync(Guid deviceId, List<Parameter> parameters, CancellationToken ct = default)
    {
        return await _coordinatorService.WriteDeviceParametersAsync(deviceId, parameters, ct);
    }

    /// <summary>
    /// The rebooting broadcast is awaited first, so listeners are told before the reboot is
    /// requested, whatever its outcome.
    /// </summary>
    public async Task<OperationResult> RebootDeviceAsync(Guid deviceId, CancellationToken ct = default)
    {
        await BroadcastDeviceIsRebootingAsync(deviceId);

        return await _coordinatorService.RebootDeviceAsync(deviceId, ct);
    }

    public void CancelCurrentOperation(Guid deviceId)
    {
        _coordinatorService.CancelCurrentOperation(deviceId);
    }

    public Task BroadcastAddDeviceRequestAsync(string deviceFactoryName)
    {
        return _eventBroadcastService.BroadcastAddDeviceRequestCreatedAsync(deviceFactoryName);
    }

    public Task BroadcastPreparedValuesChangedAsync(Guid deviceId, PreparedValuesState state)
    {
        return _eventBroadcastService.BroadcastPreparedValuesStateChangedAsync(deviceId, state);
    }

    public Task BroadcastDeviceOnlineAsync(Guid deviceId)
    {
        return _eventBroadcastService.BroadcastDeviceOnlineAsync(deviceId);
    }

    public Task BroadcastDeviceOfflineAsync(Guid deviceId)
    {
        return _eventBroadcastService.BroadcastDeviceOfflineAsync(deviceId);
    }

    public Task BroadcastDeviceIsRebootingAsync(Guid deviceId)
    {
        return _eventBroadcastService.BroadcastDeviceIsRebootingAsync(deviceId);
    }
    public Task BroadcastDeviceConnectionStartedAsync(Guid deviceId)
    {
        return _eventBroadcastService.BroadcastDeviceConnectionStartedAsync(deviceId);
    }
    public Task BroadcastDeviceConnectionErrorAsync(Guid deviceId, string? errorMessage)
    {
        return _eventBroadcastService.BroadcastDeviceConnectionErrorAsync(deviceId, errorMessage);
    }

    /// <summary>
    /// Получить шаблон устройства для устройства, доступного в сети, по данным онлайн-устройства
    /// </summary>
    public DeviceInfo GetDeviceTemplate(DeviceInfo onlineInfo)
    {
        return GetDeviceTemplate(onlineInfo.Name, onlineInfo.FirmwareVersion, onlineInfo.Algorithm);
    }


    /// <summary>
    /// Получить шаблон устройства для устройства, доступного в сети, по данным онлайн-устройства
    /// </summary>
    public DeviceInfo? GetDeviceTemplate(string deviceName, string? firmwareVersion, DeviceAlgorithm? algorithm)
    {
        // A non-empty algorithm name replaces the device name, and the algorithm's version
        // replaces the firmware version even if it is null. For example, name "X", firmware "1.2"
        // and algorithm "Y" with version "3" search for "Y" and "3".
        string searchName = deviceName;
        string? searchVersion = firmwareVersion;
        if (!string.IsNullOrEmpty(algorithm?.Name))
        {
            searchName = algorithm.Name;
            searchVersion = algorithm.Version;
        }

        // An exact match without an image takes the image of a name-only match, and it is set on
        // the returned object itself.
        var onlineDeviceTemplate = _offlineService.FindDevice(searchName, searchVersion);
        if (onlineDeviceTemplate is not null && onlineDeviceTemplate.Image is null)
        {
            var device = _offlineService.FindDeviceWithImageByName(searchName);
            onlineDeviceTemplate.Image = device?.Image;
        }
        else if (onlineDeviceTemplate is null)
        {
            // With no exact match, the name-only entry with an image is returned through
            // TemplateInfoCopy with its firmware version and WhatsNew emptied. The result is null
            // if neither lookup finds anything.
            onlineDeviceTemplate = _offlineService.FindDeviceWithImageByName(searchName);
            if (onlineDeviceTemplate is not null)
            {
                onlineDeviceTemplate = onlineDeviceTemplate.TemplateInfoCopy();
                onlineDeviceTemplate.FirmwareVersion = string.Empty;
                onlineDeviceTemplate.WhatsNew = string.Empty;
            }
        }
        return onlineDeviceTemplate;
    }

    /// <summary>
    /// Найти устройство в хранилище по заводскому номеру
    /// <param name="factoryNumber">Заводской номер</param>
    /// </summary>
    public DeviceAggregate? FindDevice(string factoryNumber)
    {
        // Searches the repository, not memory storage, ignoring case. An empty number returns
        // null, and the first match wins.
        if (string.IsNullOrEmpty(factoryNumber)) return null;
        
        foreach (var storage in _repository.GetAll())
        {
            if (storage is DeviceAggregate device
                && string.Compare(device.FactoryNumber, factoryNumber, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return device;
            }
        }
        return null;
    }
}
