/*
 * Updates a shared FList field without locks. It reads the current list, computes a replacement
 * from it, and publishes that replacement with Interlocked.CompareExchange only if the field still
 * holds the list that was read, retrying otherwise. Because FList nodes are never mutated,
 * swapping one reference publishes a whole new list, and lists built from the old one share its
 * nodes. The two overloads differ only in the extra argument handed to the transformer.
 */
using System.Threading;

namespace FunctionalProgramming;

/// <summary>
/// Неблокирующие (lock-free) обновления состояния на основе CAS.
/// Паттерн: read → transform → compare-and-swap, с повтором при конфликте.
/// Позволяет атомарно модифицировать структуры данных на ссылочном уровне без блокировок —
/// подходит для случаев, где несколько потоков применяют свои обновления параллельно без lock.
/// </summary>
public static class FListInterlocked
{
    /// <summary>
    /// Атомарно применяет <paramref name="transformer"/> к текущему значению <paramref name="location"/>
    /// (паттерн read → transform → CAS, с retry при конфликте).
    /// </summary>
    /// <typeparam name="T">Тип элементов <see cref="FList{T}"/>.</typeparam>
    /// <param name="location">Ссылка на список, который нужно атомарно обновить.</param>
    /// <param name="transformer">Чистая функция создающая новое значение из текущего.</param>
    /// <returns>
    /// <c>true</c> при успехе; <c>false</c> если transformer вернул тот же экземпляр
    /// (никаких записей выполнено не было).
    /// </returns>
    /// <remarks>
    /// transformer должен быть чистым — он может выполняться неограниченно много раз
    /// при конкурентных обновлениях.
    /// </remarks>
    public static bool Update<T>(
        ref FList<T> location,
        Func<FList<T>, FList<T>> transformer)
    {
        ArgumentNullException.ThrowIfNull(transformer);

        // Volatile.Read gives a fresh value of the field for the first attempt.
        var oldValue = Volatile.Read(ref location);
        while (true)
        {
            var newValue = transformer(oldValue);
            // Identity decides here, not structural equality. When the transformer hands back the
            // very list it received, nothing is written and false is returned; an equal but new
            // list is still written.
            if (ReferenceEquals(oldValue, newValue))
                return false;

            // CompareExchange stores newValue only if location still references oldValue, and it
            // returns the value it actually found.
            var witness = Interlocked.CompareExchange(ref location, newValue, oldValue);
            if (ReferenceEquals(witness, oldValue))
                return true;

            // On a conflict the returned witness is the latest value, so the loop reruns the
            // transformer on it instead of reading again. Under contention this can repeat many
            // times.
            oldValue = witness;
        }
    }

    /// <summary>
    /// Атомарно применяет <paramref name="transformer"/> к текущему значению <paramref name="location"/>,
    /// передавая дополнительный аргумент <paramref name="arg"/>.
    /// Паттерн read → transform → CAS, с retry при конфликте.
    /// </summary>
    /// <typeparam name="T">Тип элементов <see cref="FList{T}"/>.</typeparam>
    /// <typeparam name="TArg">Тип дополнительного аргумента transformer-а.</typeparam>
    /// <param name="location">Ссылка на список, который нужно атомарно обновить.</param>
    /// <param name="transformer">Чистая функция создающая новое значение из текущего и аргумента.</param>
    /// <param name="arg">Аргумент передаваемый в transformer на каждой итерации (включая retry).</param>
    /// <returns>
    /// <c>true</c> при успехе; <c>false</c> если transformer вернул тот же экземпляр.
    /// </returns>
    /// <remarks>
    /// transformer должен быть чистым — он может выполняться неограниченно много раз
    /// при конкурентных обновлениях.
    /// </remarks>
    public static bool Update<T, TArg>(
        ref FList<T> location,
        Func<FList<T>, TArg, FList<T>> transformer,
        TArg arg)
    {
        ArgumentNullException.ThrowIfNull(transformer);

        var oldValue = Volatile.Read(ref location);
        while (true)
        {
            // arg is passed unchanged on every attempt, including retries.
            var newValue = transformer(oldValue, arg);
            if (ReferenceEquals(oldValue, newValue))
                return false;

            var witness = Interlocked.CompareExchange(ref location, newValue, oldValue);
            if (ReferenceEquals(witness, oldValue))
                return true;

            oldValue = witness;
        }
    }
}
