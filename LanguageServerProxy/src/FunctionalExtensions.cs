/*
 * Option, task and tuple helpers that the proxy's files call and that FunctionalProgramming does
 * not offer: the value of an Option, a checked cast, mapping to a nullable result, a step run on
 * None, a Match whose branches return tasks, mapping with an asynchronous function, bool
 * negation, three-element tuple application and mapping a task's result. Declared in the proxy's
 * namespace, so these are found before the imported extensions.
 */
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace LanguageServerProxy;

internal static class FunctionalExtensions
{
    extension<T>(Option<T> option)
    {
        /// <summary>The value of Some; reading it from None throws InvalidOperationException.</summary>
        internal T Value => option.Match(value => value, () => throw new InvalidOperationException());
    }

    /// <summary>Some when the value is a TResult, else None.</summary>
    internal static Option<TResult> Cast<TResult>(this Option<object> option) =>
        option.Bind(value => value is TResult result ? Some(result) : None);

    /// <summary>Maps Some through a function whose null result becomes None.</summary>
    internal static Option<TResult> MapValue<T, TResult>(this Option<T> option, Func<T, TResult?> func)
        where TResult : class =>
        option.Bind(value => func(value) is { } result ? Some(result) : None);

    /// <summary>Runs none when the Option is None and passes the Option on.</summary>
    internal static Task<Option<T>> Otherwise<T>(this Option<T> option, Func<Task> none) =>
        option.IfNone(none);

    internal static Task MatchTask<T>(this Option<T> option, Func<T, Task> some, Func<Task> none) =>
        option.Match(some, none);

    /// <summary>Runs the asynchronous function on Some and keeps its result as an Option.</summary>
    internal static async Task<Option<TResult>> Map<T, TResult>(this Option<T> option, Func<T, Task<TResult>> func) =>
        option.IsSome ? Some(await func(option.Value)) : None;

    internal static bool Not(this bool value) => !value;

    internal static TResult Apply<T1, T2, T3, TResult>(this (T1, T2, T3) tuple, Func<T1, T2, T3, TResult> func) =>
        func(tuple.Item1, tuple.Item2, tuple.Item3);

    internal static async Task<TResult> Select<T, TResult>(this Task<T> task, Func<T, TResult> selector) =>
        selector(await task);
}
