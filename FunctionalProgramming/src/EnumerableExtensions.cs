/*
 * Runs a callback over every item of a synchronous or asynchronous sequence, strictly one item at
 * a time. Each overload finishes or awaits the callback for an item before it moves to the next,
 * so callbacks never overlap.
 */
namespace FunctionalProgramming;

/// <summary>
/// Методы расширения для IEnumerable
/// </summary>
public static class EnumerableExtensions
{
    /// <summary>
    /// Выполнить действие для каждого элемента последовательности
    /// </summary>
    public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
    {
        foreach (var item in enumerable) action(item);
    }

    public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T, int> action)
    {
        // The index starts at 0 and grows by one per item, so it matches the item's position in
        // enumeration order.
        int i = 0;
        foreach (var item in enumerable)
        {
            action(item, i++);
        }
    }

    /// <summary>
    /// Each returned task is awaited before the next item is fetched. A failing task stops the
    /// loop, and its exception surfaces from the returned task.
    /// </summary>
    public static async Task ForEach<T>(this IEnumerable<T> enumerable, Func<T, Task> func)
    {
        foreach (var item in enumerable)
            await func(item);
    }

    public static async Task ForEach<T>(this IAsyncEnumerable<T> enumerable, Func<T, Task> func)
    {
        // The enumerator is created by hand so that the finally block can await DisposeAsync even
        // when func throws or MoveNextAsync fails.
        var asyncEnumerator = enumerable.GetAsyncEnumerator();

        try
        {
            while (await asyncEnumerator.MoveNextAsync())
            {
                var item = asyncEnumerator.Current;
                await func(item);
            }
        }
        finally
        {
            await asyncEnumerator.DisposeAsync();
        }
    }

    public static async Task ForEach<T>(this IAsyncEnumerable<T> enumerable, Action<T> func)
    {
        var asyncEnumerator = enumerable.GetAsyncEnumerator();

        try
        {
            while (await asyncEnumerator.MoveNextAsync())
            {
                var item = asyncEnumerator.Current;
                func(item);
            }
        }
        finally
        {
            await asyncEnumerator.DisposeAsync();
        }
    }
}
