/*
 * Looks up a key in a Dictionary and returns the result as an Option, so a missing key gives
 * Prelude.None rather than an exception.
 */
namespace FunctionalProgramming;

/// <summary>
/// Методы расширения для работы с коллекциями <see cref="Dictionary{TKey,TValue}"/>
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// Попытка получения значения из <see cref="IDictionary{TKey,TValue}"/>
    /// </summary>
    /// <typeparam name="TKey">тип ключа элемента коллекции</typeparam>
    /// <typeparam name="TValue">тип значения элемента коллекции</typeparam>
    /// <param name="dictionary"> коллекция <see cref="Dictionary{TKey,TValue}" />,
    /// в которой необходимо попытатиться получить элемент</param>
    /// <param name="key">ключ для поиска</param>
    /// <returns>
    /// Если элемент в коллекции присутствует - Some(Value),
    /// иначе - None
    /// </returns>
    public static Option<TValue> GetValueOrNone<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
    {
        // TryGetValue does a single lookup, and both branches of the conditional are converted to
        // the Option<TValue> return type.
        return dictionary.TryGetValue(key, out var result) ? result : Prelude.None;
    }
}
