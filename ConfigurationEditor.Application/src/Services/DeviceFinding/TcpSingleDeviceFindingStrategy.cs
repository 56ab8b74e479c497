/*
 * Looks up devices at one IP address that is fixed when the strategy is created, and streams each
 * one as a DiscoveredDevice carrying a deferred settings reader. The whole lookup is awaited
 * before the first device is yielded. A device's configuration is read only when its delegate is
 * invoked, using the token passed at that time.
 */
using System.Runtime.CompilerServices;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceFinding;

public class TcpSingleDeviceFindingStrategy : IDeviceFindingStrategy
{
    private readonly IFindDevicesService _findDevicesService;
    private readonly IGetDeviceConfigService _getDeviceConfigService;
    private readonly string _ipAddress;

    public TcpSingleDeviceFindingStrategy(
        IFindDevicesService findDevicesService,
        IGetDeviceConfigService getDeviceConfigService,
        string ipAddress)
    {
        _findDevicesService = findDevicesService;
        _getDeviceConfigService = getDeviceConfigService;
        _ipAddress = ipAddress;
    }

    public async IAsyncEnumerable<DiscoveredDevice> SearchAsync(
        [EnumeratorCancellation] CancellationToken token)
    {
        var foundDevices = await _findDevicesService.FindTcpDeviceAsync(_ipAddress, token);

        foreach (var device in foundDevices)
        {
            // Checking between yields lets a consumer that cancels mid-enumeration stop before the
            // next device is produced.
            token.ThrowIfCancellationRequested();

            // The lambda captures this iteration's device, so each reader targets its own
            // IpAddress.
            yield return new DiscoveredDevice(
                device,
                ct => _getDeviceConfigService.GetTcpDeviceConfigAsync(device.IpAddress, ct));
        }
    }
}
