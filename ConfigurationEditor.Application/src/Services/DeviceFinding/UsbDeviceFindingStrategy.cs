/*
 * Scans the USB serial ports reported by the find service and queries each port for devices. Each
 * device found is streamed as a DiscoveredDevice with a deferred settings reader. The port list is
 * fetched synchronously before any await. Ports are handled in order, so all devices from one port
 * are yielded before the next port is queried.
 */
using System.Runtime.CompilerServices;
using ConfigurationEditor.Application.Services;
using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services.DeviceFinding;

public class UsbDeviceFindingStrategy : IDeviceFindingStrategy
{
    private readonly IFindDevicesService _findDevicesService;
    private readonly IGetDeviceConfigService _getDeviceConfigService;

    public UsbDeviceFindingStrategy(
        IFindDevicesService findDevicesService,
        IGetDeviceConfigService getDeviceConfigService)
    {
        _findDevicesService = findDevicesService;
        _getDeviceConfigService = getDeviceConfigService;
    }

    public async IAsyncEnumerable<DiscoveredDevice> SearchAsync(
        [EnumeratorCancellation] CancellationToken token)
    {
        var availableUsbPortInfos = _findDevicesService.GetAvailableJalmenexUsbDevices();
        foreach (var portInfo in availableUsbPortInfos)
        {
            token.ThrowIfCancellationRequested();

            // A port whose path is null, empty or whitespace is skipped without being queried.
            if (string.IsNullOrWhiteSpace(portInfo.PortPath))
                continue;

            var foundDevices = await _findDevicesService.FindUsbDeviceAsync(portInfo.PortPath, token);

            foreach (var device in foundDevices)
            {
                token.ThrowIfCancellationRequested();

                // The reader uses the device's own SerialPort rather than portInfo.PortPath, and
                // runs only when invoked.
                yield return new DiscoveredDevice(
                    device,
                    ct => _getDeviceConfigService.GetUsbDeviceConfigAsync(device.SerialPort, ct));
            }
        }
    }
}
