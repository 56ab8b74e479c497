namespace FunctionalProgramming;

/// <summary>
/// Маркер пустого списка, приводимый к <see cref="FList{T}"/> любого типа
/// </summary>
public readonly struct Empty
{
    /// <summary>
    /// Единственный экземпляр маркера пустого списка
    /// </summary>
    public static Empty Instance { get; } = new();
}
