// ReSharper disable once CheckNamespace

namespace AgentModel.Implementations.Saga;

/// <summary>
/// Дополнительные параметры запуска оркестратора саги
/// </summary>
internal readonly struct SagaOptions
{
    /// <summary>
    /// Ручное завершение
    /// </summary>
    internal bool ManualTermination { get; init; }
    
    /// <summary>
    /// Обработчик завершения
    /// </summary>
    internal bool EnableCompletionHandler { get; init; }
}
