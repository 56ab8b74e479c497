using ConfigurationEditor.Application.Domain;

namespace ConfigurationEditor.Application.Contracts
{
    /// <summary>
    /// Интерфейс для оперативного хранилища
    /// </summary>
    internal interface IMemoryStorage
    {
        /// <summary>
        /// Сохранить агрегат в оперативной памяти
        /// </summary>
        /// <param name="id">Идентификатор агрегата</param>
        /// <param name="aggregate">Агрегат</param>
        void Save(Guid id, IAggregate aggregate);

        /// <summary>
        /// Загрузить агрегат из оперативной памяти
        /// </summary>
        /// <param name="id">Идентификатор агрегата</param>
        /// <returns>Загруженный из памяти агрегат</returns>
        IAggregate Load(Guid id);

        /// <summary>
        /// Получить все агрегаты данного типа из оперативной памяти
        /// </summary>
        IEnumerable<IAggregate> GetAll();

        /// <summary>
        /// Получить идентификатор агрегат по самому агрегату из оперативной памяти
        /// </summary>
        Guid? FindByAggregate(IAggregate aggregate);

        /// <summary>
        /// Удалить агрегат из оперативной памяти
        /// </summary>
        /// <param name="id">Идентификатор агрегата</param>
        void Delete(Guid id);

        /// <summary>
        /// Проверить существование агрегата в памяти
        /// </summary>
        /// <param name="id">Идентификатор агрегата</param>
        /// <returns></returns>
        bool Exists(Guid id);

        /// <summary>
        /// Очистить все данные
        /// </summary>
        void Reset();
    }    
}
