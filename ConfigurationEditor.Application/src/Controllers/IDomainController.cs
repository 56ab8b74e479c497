using ConfigurationEditor.Application.Domain;
using ConfigurationEditor.DeviceCommunication;
using ConfigurationEditor.Messages.Commands;
using ConfigurationEditor.Messages.CommandResults;
using System.Collections.Immutable;

namespace ConfigurationEditor.Application.Controllers
{
    /// <summary>
    /// Интерфейс для класса-контроллера
    /// </summary>
    public interface IDomainController
    {
        /// <summary>
        /// Тип контроллера
        /// </summary>
        Type ControllerType { get; }

        /// <summary>
        /// Добавить новый агрегат (устройство)
        /// </summary>
        /// <param name="command">Объект команды добавления агрегата</param>
        AddNewDeviceResult AddNewDevice(AddNewDeviceCommand command);
      
        /// <summary>
        /// Переименовать агрегат во всех хранилищах
        /// (В файлах меняется только имя агрегата и GUID остаётся прежним. Имя файла и его расположение не меняются)
        /// </summary>
        /// <param name="componentId">Идентификатор агрегата/вьюмодели</param>
        /// <param name="newName">Новое имя</param>
        /// <param name="isModified">Результат <see langword="true"/> - было изменено имя агрегата, <see langword="false"/> - имя агрегата не изменилось</param>
        /// <returns>Новый путь файла, при изменении имени</returns>
        ImmutableArray<string> Rename(Guid componentId, string newName, out bool isModified);

        /// <summary>
        /// Полностью удалить агрегат из памяти и с диска
        /// </summary>
        /// <param name="componentId">Идетфикатор агрегата</param>
        void Remove(Guid componentId);

        /// <summary>
        /// Удалить агрегат из памяти, оставив файл на диска
        /// </summary>
        /// <param name="componentId">Идетфикатор агрегата</param>
        void RemoveByLink(Guid componentId);

        /// <summary>
        /// Сохранить агрегат на диск
        /// </summary>
        /// <param name="componentId">Идентификатор сохраняемого агрегата</param>
        /// <returns>Результат <see langword="true"/> - сохранение выполнено или не требовалось, <see langword="false"/> - сохранить данные не удалось</returns>
        bool Save(Guid componentId);

        /// <summary>
        /// Загрузить данные в агрегат с диска
        /// </summary>
        /// <param name="componentId">Идентификатор загружаемого агрегата</param>
        void Rollback(Guid componentId);

        /// <summary>
        /// Очистить всю информацию в памяти и с диска
        /// </summary>
        void Reset();

        /// <summary>
        /// Открыть агрегат из файла
        /// </summary>
        /// <param name="command">Объект команды открытия агрегата</param>
        void Open(OpenDeviceFromFileCommand command);

        /// <summary>
        /// Найти агрегат по идентификатору
        /// </summary>
        /// <param name="componentId">Идентификатор искомого агрегата</param>
        IAggregate Find(Guid componentId);

        /// <summary>
        /// Найти агрегат по идентификатору в проекте-шаблоне
        /// </summary>
        /// <param name="id">Идентификатор искомого агрегата</param>
        IAggregate FindByLink(Guid id);

        /// <summary>
        /// Вернуть запрос для TagMap модуля
        /// </summary>
        string GetTagMapQuery(Guid componentId);

        /// <summary>
        /// Событие, возникающее, когда агрегат сохранён на диске
        /// </summary>
        event Action<Guid>? ComponentSaved;

        /// <summary>
        /// Событие, возникающее, когда агрегату меняют имя
        /// </summary>
        event Action<Guid>? ComponentRenamed;

        /// <summary>
        /// Событие, возникающее, когда агрегат загружается с диска
        /// </summary>
        event Action<Guid>? ComponentLoaded;

        /// <summary>
        /// Событие, возникающее, когда обнаружена ошибка в компоненте
        /// </summary>
        event Action<Guid>? ComponentErrorDetected;

        /// <summary>
        /// Событие, возникающее, когда обнаруженная ошибка в компоненте исправлена
        /// </summary>
        event Action<Guid>? ComponentErrorFixed;
    }
}
