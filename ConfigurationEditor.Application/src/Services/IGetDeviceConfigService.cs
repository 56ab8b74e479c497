using ConfigurationEditor.DeviceCommunication;

namespace ConfigurationEditor.Application.Services;

/// <summary>
/// Сервис для чтения конфигурации устройства онлайн
/// </summary>
public interface IGetDeviceConfigService
{
    /// <summary>
    /// Чтение конфигурации устройства с указанным IP-адресом
    /// <param name="ipAddress">IP-адрес устройства</param>
    /// </summary>
    Task<DeviceParameters?> GetTcpDeviceConfigAsync(string ipAddress, CancellationToken cancellationToken = default);
    /// <summary>
    /// Чтение конфигурации устройства с указанным COM-портом
    /// <param name="comPort">Имя COM-порта</param>
    /// </summary>
    Task<DeviceParameters?> GetUsbDeviceConfigAsync(string comPort, CancellationToken cancellationToken = default);
}
