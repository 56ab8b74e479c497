/*
 * Keeps discovered devices in memory keyed by factory number, so one physical device is stored
 * once whatever link it was found on. Both add methods validate the key and then overwrite any
 * existing entry, so a device found again over USB replaces its earlier TCP entry. A
 * ConcurrentDictionary lets several threads add, look up and remove entries without their own
 * locking.
 */
using System.Collections.Concurrent;
using ConfigurationEditor.Application.Properties;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.Application.DeviceCache;

public class DeviceStructsCache : IDeviceStructsCache
{
    private readonly ConcurrentDictionary<string, CachedDevice> _devices = new();

    public void AddTcpDevice(CsDevTcp device)
    {
        var key = device.Info.FactoryNumber;
        // Rejects null, empty or whitespace-only factory numbers with an ArgumentException
        // carrying the resource message.
        ValidateFactoryNumber(key, nameof(device));

        _devices[key] = CachedDevice.FromTcp(device);
    }

    public void AddRtuDevice(CsDevRtu device)
    {
        var key = device.Info.FactoryNumber;
        ValidateFactoryNumber(key, nameof(device));

        _devices[key] = CachedDevice.FromRtu(device);
    }

    public CachedDevice? GetDevice(string factoryNumber)
    {
        return _devices.TryGetValue(factoryNumber, out var cachedDevice) ? cachedDevice : null;
    }

    public bool Contains(string factoryNumber)
    {
        return _devices.ContainsKey(factoryNumber);
    }

    public bool Remove(string factoryNumber)
    {
        return _devices.TryRemove(factoryNumber, out _);
    }

    public void Clear()
    {
        _devices.Clear();
    }

    public IReadOnlyCollection<CachedDevice> GetAllDevices()
    {
        // Copies the values into a new list, so the returned collection is a snapshot that later
        // adds or removals do not change.
        return _devices.Values.ToList().AsReadOnly();
    }

    private static void ValidateFactoryNumber(string factoryNumber, string paramName)
    {
        if (string.IsNullOrWhiteSpace(factoryNumber))
            throw new ArgumentException(ExceptionMessages.FactoryNumberValidationException, paramName);
    }
}
