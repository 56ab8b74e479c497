namespace AgentModel;

/// <summary>
/// Общее время
/// </summary>
public interface ITimeProvider
{
    /// <summary>
    /// Текущее время в миллисекундах
    /// </summary>
    long Now { get; }

    /// <summary>
    /// Запустить таймер
    /// </summary>
    void StartTimer(Action callback);
}
