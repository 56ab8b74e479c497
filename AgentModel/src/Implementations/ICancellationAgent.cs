namespace AgentModel.Implementations;

/// <summary>
/// Агент, ответственный за отмену работы оркестратора выполняемой саги
/// </summary>
public interface ICancellationAgent
{
    /// <summary>
    /// Получение объекта отмены
    /// </summary>
    Task<DisposableCancellation> CreateCancellationSource();

    /// <summary>
    /// Отменить список зарегистрированных задач
    /// </summary>
    Task Cancel();

    /// <summary>
    /// Наблюдать за выполнением задач
    /// </summary>
    Task StartWatching();

    /// <summary>
    /// Прекратить отслеживать выполнение задач
    /// </summary>
    Task StopWatching();
}
