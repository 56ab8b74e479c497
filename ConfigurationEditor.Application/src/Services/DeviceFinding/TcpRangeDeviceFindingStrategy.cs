/*
 * Turns a scan of the TCP range from ipStart to ipEnd into a stream of DiscoveredDevice values,
 * one per device the find service yields. Nothing is fetched during the scan; each entry carries a
 * delegate that requests that device's configuration by its IP address only when invoked.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ConfigurationEditor.Application.Services.DeviceFinding;

public class TcpRangeDeviceFindingStrategy(
    IFindDevicesService findDevicesService,
    IGetDeviceConfigService getDeviceConfigService,
    string ipStart,
    string ipEnd) : IDeviceFindingStrategy
{
    private readonly IFindDevicesService _findDevicesService = findDevicesService;
    private readonly IGetDeviceConfigService _getDeviceConfigService = getDeviceConfigService;
    private readonly string _ipStart = ipStart;
    private readonly string _ipEnd = ipEnd;

    public async IAsyncEnumerable<DiscoveredDevice> SearchAsync([EnumeratorCancellation] CancellationToken token)
    {
        await foreach (var device in _findDevicesService.FindTcpDevicesInRangeAsync(_ipStart, _ipEnd, token))
        {
            // Checking after each found device ends enumeration promptly even if the scan source
            // keeps yielding results.
            token.ThrowIfCancellationRequested();
            yield return new DiscoveredDevice(
                device,
                ct => _getDeviceConfigService.GetTcpDeviceConfigAsync(device.IpAddress, ct)
            );
        }
    }
}
