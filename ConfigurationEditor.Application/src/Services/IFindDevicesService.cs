/*
 * Discovers devices over TCP/IP and USB serial ports. Single-address and single-port lookups
 * return a finished list, while a range scan yields each device as it is found, so results can be
 * used before the scan completes. All lookups take a cancellation token, and the COM-port listing
 * is synchronous.
 */
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.Application.Services;

public interface IFindDevicesService
{
    /// <summary>
    /// Поиск устройства по TCP
    /// </summary>
    Task<IReadOnlyList<DeviceInfo>> FindTcpDeviceAsync(string ipAddress, CancellationToken cancellationToken = default);
    /// <summary>
    /// Получить все доступные устройства в диапазоне
    /// </summary>
    IAsyncEnumerable<DeviceInfo> FindTcpDevicesInRangeAsync(string ipAddressStart, string ipAddressEnd, CancellationToken cancellationToken = default);

    /// <summary>
    /// Получить USB устройство
    /// </summary>
    Task<IReadOnlyList<DeviceInfo>> FindUsbDeviceAsync(string comPort, CancellationToken cancellationToken = default);
    /// <summary>
    /// Получить список доступных COM-портов устройств
    /// </summary>
    IReadOnlyList<ComPortInfo> GetAvailableJalmenexUsbDevices();
}
