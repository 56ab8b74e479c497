using System.Collections.Immutable;

namespace ConfigurationEditor.Application.Domain;

/// <summary>
/// Интерфейс агрегата
/// </summary>
public interface IAggregate
{
    /// <summary> Уникальный идентификатор на основе GUID </summary>
    Guid ComponentUId { get; }

    /// <summary> Идентификатор агрегата в проекте-шаблоне </summary>
    [DoNotCompare]
    Guid Link { get; set; }

    /// <summary> Тип контроллера для агрегата </summary>
    Type ControllerType { get; }

    /// <summary> Имя устройства </summary>
    string InstanceName { get; }

    /// <summary> Путь в дереве проекта </summary>
    string ComponentPath { get; }

    /// <summary> 
    /// Метод для получения пути к файлу, связанному с устройством. 
    /// Например, для агрегата, хранящегося в файле, будет возвращён путь к файлу, а для списка устройств вернётся пустая строка.
    /// </summary>
    /// <returns>Путь к файлу!</returns>
    ImmutableArray<string> GetFilePath();

    /// <summary>
    /// Метод для получения пути для файла по умолчанию
    /// </summary>
    /// <returns>Путь к файлу по умолчанию!</returns>
    string GetDefaultFilePath();

    /// <summary>
    /// Получить снапшот текущего состояния агрегата
    /// </summary>
    IAggregate GetSnapshot();

    /// <summary>
    /// Сравнение состояний двух агрегатов
    /// </summary>
    bool CompareWith(IAggregate other);

    /// <summary>
    /// Смена имени компонента
    /// </summary>
    void SetInstanceName(string name);

    /// <summary>
    /// Смена идентификатора компонента
    /// </summary>
    void SetComponentUID(Guid componentUId);

    /// <summary>
    /// Смена пути в дереве компонентов
    /// </summary>
    void SetComponentPath(string path);
}
