/*
 * Wraps a pure function with a cache: each distinct argument is computed once and then served from
 * the cache for the life of the returned function.
 */
using System.Collections.Concurrent;

namespace LanguageServerProxy;

internal static class Memoization
{
    internal static Func<TIn, TOut> Memoize<TIn, TOut>(Func<TIn, TOut> func) where TIn : notnull
    {
        var cache = new ConcurrentDictionary<TIn, TOut>();
        return argument => cache.GetOrAdd(argument, func);
    }
}
