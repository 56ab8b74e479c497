using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.DeviceCommunication.CsDevLibInterop;

namespace ConfigurationEditor.Application.DeviceCache
{
    /// <summary>
    /// Интерфейс для класса-кэша информации по подключенным устройствам
    /// </summary>
    public interface IDeviceStructsCache
    {
        /// <summary>
        /// Добавить в кэш устройство, доступное по TCP/IP
        /// </summary>
        /// <param name="device">Информация об устройстве</param>
        void AddTcpDevice(CsDevTcp device);

        /// <summary>
        /// Добавить в кэш устройство, доступное по USB
        /// </summary>
        /// <param name="device">Информация об устройстве</param>
        void AddRtuDevice(CsDevRtu device);

        /// <summary>
        /// Получить устройство из кэша по заводскому номеру
        /// </summary>
        CachedDevice? GetDevice(string factoryNumber);

        /// <summary>
        /// Проверить существование устройства в кэше
        /// </summary>
        bool Contains(string factoryNumber);

        /// <summary>
        /// Удалить устройство с указанным заводским номером
        /// </summary>
        bool Remove(string factoryNumber);

        /// <summary>
        /// Очистить кэш
        /// </summary>
        void Clear();

        /// <summary>
        /// Получить все устройство в кэше       
        /// </summary>
        IReadOnlyCollection<CachedDevice> GetAllDevices();
    }
}
