/*
 * Provides the same in-memory device cache as the production one, keyed by factory number in a
 * ConcurrentDictionary, for use with the simulated device layer. Adding replaces any existing
 * entry with the same factory number, and a blank number throws ArgumentException with fixed text
 * instead of a resource message.
 */
using System.Collections.Concurrent;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.Application.DeviceCache;

public class DeviceCacheMock : IDeviceStructsCache
{
    private readonly ConcurrentDictionary<string, CachedDevice> _devices = new();

    public void AddTcpDevice(CsDevTcp device)
    {
        var key = device.Info.FactoryNumber;
        // Whitespace-only keys are rejected too, so "  " throws just like an empty string.
        if (string.IsNullOrWhiteSpace(key))
            throw new ArgumentException("Device must have a factory number", nameof(device));

        _devices[key] = CachedDevice.FromTcp(device);
    }

    public void AddRtuDevice(CsDevRtu device)
    {
        var key = device.Info.FactoryNumber;
        if (string.IsNullOrWhiteSpace(key))
            throw new ArgumentException("Device must have a factory number", nameof(device));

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
        // Returns a copied snapshot, so later changes to the cache do not appear in it.
        return _devices.Values.ToList().AsReadOnly();
    }
}
