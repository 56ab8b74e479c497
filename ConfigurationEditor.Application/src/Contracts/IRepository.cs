using ConfigurationEditor.Application.Domain;
using System.Collections.Immutable;

namespace ConfigurationEditor.Application.Contracts
{
    /// <summary>
    /// Абстракция над хранилищами (слоем доступа к данным)
    /// </summary>
    internal interface IRepository
    {
        /// <summary>
        /// Сохранить данные агрегата в оперативной памяти
        /// </summary>
        /// <param name="model">Агрегат</param>
        void Save(IAggregate model);

        /// <summary>
        /// Сохранить данные агрегата на диске
        /// </summary>
        /// <param name="model">Агрегат</param>
        void SaveToFile(IAggregate model);

        /// <summary>
        /// Получить данные об агрегате из оперативной памяти
        /// </summary>
        /// <param name="id">Идентификатор агрегата</param>
        /// <returns>Данные агрегата</returns>
        IAggregate Get(Guid id);

        /// <summary>
        /// Получить список всех агрегатов в оперативной памяти
        /// </summary>
        IEnumerable<IAggregate> GetAll();

        /// <summary>
        /// Загрузить агрегат из файла на диске, не изменяя связанного с ним файла
        /// </summary>
        /// <param name="id">Идентификатор устройства</param>
        /// <param name="filePath">Путь и имя файла</param>
        /// <returns>Загруженный агрегат</returns>
        IAggregate LoadFromFile(Guid id, ImmutableArray<string> filePath);

        /// <summary>
        /// Загрузить агрегат из файла на диске и связать его с файлов по указанному пути
        /// </summary>
        /// <param name="id">Идентификатор устройства</param>
        /// <param name="filePath">Путь и имя файла</param>
        void Load(Guid id, ImmutableArray<string> filePath);

        /// <summary>
        /// Заново загрузить агрегат с диска
        /// </summary>
        /// <param name="id">Идентификатор устройства</param>
        void ForceReload(Guid id);
      
        /// <summary>
        /// Удалить агрегат из памяти
        /// </summary>
        /// <param name="id">Идентификатор устройства</param>
        void Delete(Guid id);

        /// <summary>
        /// Полностью очистить хранилище
        /// </summary>
        void Reset();

        /// <summary>
        /// Удалить файл с диска и связь с ним
        /// </summary>
        /// <param name="id">Идентификатор устройства</param>
        void DeleteFromFile(Guid id);

        /// <summary>
        /// Проверить существование агрегата в памяти
        /// </summary>
        /// <param name="id">Идентификатор агрегата</param>
        /// <returns></returns>
        bool Exists(Guid id);
    }
}
