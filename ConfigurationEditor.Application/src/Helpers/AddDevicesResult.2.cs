using ConfigurationEditor.DeviceCommunication;
using System.Collections.Generic;

namespace ConfigurationEditor.Application.Helpers
{
    /// <summary>
    /// Результат добавления найденных устройств
    /// </summary>
    /// <param name="Added">Устройства, добавленные во временное хранилище</param>
    /// <param name="AlreadyExisted">Устройства, заводские номера которых уже есть в проекте</param>
    public record AddDevicesResult(IReadOnlyList<DeviceInfo> Added, IReadOnlyList<DeviceInfo> AlreadyExisted);
}
