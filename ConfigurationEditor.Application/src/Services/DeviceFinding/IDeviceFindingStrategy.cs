namespace ConfigurationEditor.Application.Services.DeviceFinding;

/// <summary>
/// Интерфейс для стратегии поиска устройств
/// </summary>
public interface IDeviceFindingStrategy
{
    /// <summary>
    /// Метод для поиска устройств
    /// </summary>
    /// <param name="token">Токен отмены</param>
    /// <returns>Чтение из IAsyncEnumerable</returns>
    IAsyncEnumerable<DiscoveredDevice> SearchAsync(CancellationToken token);
}
