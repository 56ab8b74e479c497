/*
 * Turns plain values, nullable structs, casts and tasks into Option values, and supplies the
 * operations that work on them: match, fallback, unwrap, bind, map, filter, side-effect taps, LINQ
 * query support, sequencing and conversion to Result. Most operations exist for both Option<T> and
 * Task<Option<T>>. The task forms await the source without capturing the synchronization context,
 * then pass the Option to its own Match or to a synchronous overload here. A None short-circuits
 * every chain, so callbacks meant for a value are skipped. Select and SelectMany go through Map
 * and Bind, which is what lets query syntax compose options.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace FunctionalProgramming;

/// <summary>
/// Extensions for the Option type.
/// </summary>
public static class OptionExtensions
{
    /// <summary>
    /// Converts a task to an Option.
    /// </summary>
    /// <typeparam name="TValue">The type of the value in the task.</typeparam>
    /// <param name="task">The task to convert.</param>
    /// <returns>An Option representing the result of the task.</returns>
    public static async Task<Option<TValue>> AsOption<TValue>(this Task<TValue> task)
    {
        // The await yields the plain TValue, and the return relies on the implicit conversion from
        // TValue to Option<TValue>, the same one the plain-value overload uses. A faulted or
        // cancelled task rethrows at this await, so failures surface as exceptions, not as None.
        return await task.ConfigureAwait(false);
    }

    /// <summary>
    /// Converts a task with a nullable value to an Option.
    /// </summary>
    /// <typeparam name="TValue">The type of the value wrapped in the task's nullable result.
    /// Must be a non-nullable value type.</typeparam>
    /// <param name="task">A task that may complete with a nullable value.</param>
    /// <returns>
    /// A task that, upon completion, yields an <c>Option{TValue}</c> containing the value
    /// if the task's result is not null; otherwise, None.
    /// </returns>
    /// <remarks>
    /// The method awaits the provided task without capturing the synchronization context,
    /// ensuring that continuations may run on ThreadPool threads. Exceptions thrown by the task
    /// are propagated to the caller.
    /// </remarks>
    /// <seealso cref="Option{TValue}"/>
    public static async Task<Option<TValue>> AsOption<TValue>(this Task<TValue?> task) where TValue : struct
    {
        var result = await task.ConfigureAwait(false);
        // A null result maps to None. A present result is unwrapped through .Value before Some, so
        // the Option holds the bare struct, not a nullable. Example: a task yielding (int?)7 gives
        // Some(7), and a task yielding null gives None.
        return result is not null ? Prelude.Some(result.Value) : Prelude.None;
    }


    /// <summary>
    /// Wraps <paramref name="value"/> in an <see cref="Option{TValue}"/>.
    /// </summary>
    /// <typeparam name="TValue">The type of the value to wrap.</typeparam>
    /// <param name="value">The value to wrap.</param>
    /// <returns>An Option representing the value.</returns>
    public static Option<TValue> AsOption<TValue>(this TValue value)
    {
        // Relies entirely on the implicit conversion from TValue to Option<TValue> and adds no
        // check of its own, so it behaves exactly like assigning the value to an Option<TValue>
        // variable.
        return value;
    }

    /// <summary>
    /// Casts the object to the Option type.
    /// </summary>
    /// <typeparam name="TValue">The type of the value to cast.</typeparam>
    /// <param name="value">The object to cast.</param>
    /// <returns>An Option representing the object.</returns>
    public static Option<TValue> AsOption<TValue>(this object value) where TValue : class
    {
        // The as operator yields null instead of throwing when value is not a TValue; the class
        // constraint is what allows as here. That null then goes through the same implicit
        // conversion as any other TValue. Example: calling this on a string with TValue set to Uri
        // passes null to the conversion, exactly as converting a null Uri would.
        return value as TValue;
    }

    /// <summary>
    /// Converts a nullable value type to an Option.
    /// </summary>
    public static Option<TValue> AsOption<TValue>(this TValue? value) where TValue : struct
    {
        // A missing value gives None, and otherwise .Value strips the Nullable wrapper. Example:
        // (int?)null gives None, while (int?)0 gives Some(0), because zero is a present value and
        // not an absent one.
        return value is null ? Prelude.None : Prelude.Some(value.Value);
    }


    /// <summary>
    /// Matches a task option with functions for Some and None cases, returning a task.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The return type of the functions.</typeparam>
    /// <param name="optionTask">The task containing the Option to match.</param>
    /// <param name="some">The function to execute for Some case.</param>
    /// <param name="none">The function to execute for None case.</param>
    /// <returns>A Task containing the result of the matched function.</returns>
    public static async Task<TR> Match<T, TR>(this Task<Option<T>> optionTask, Func<T, Task<TR>> some, Func<Task<TR>> none)
    {
        // There are two awaits. The inner one obtains the Option; its Match then picks some or
        // none and returns that function's Task<TR>, which the outer await unwraps. Only the
        // chosen function is invoked. An exception from it, or from optionTask, surfaces through
        // the returned task.
        return await (await optionTask.ConfigureAwait(false)).Match(some, none).ConfigureAwait(false);
    }

    /// <summary>
    /// Matches a task option with functions for Some and None cases, returning a result.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The return type of the functions.</typeparam>
    /// <param name="optionTask">The task containing the Option to match.</param>
    /// <param name="some">The function to execute for Some case.</param>
    /// <param name="none">The function to execute for None case.</param>
    /// <returns>The result of the matched function.</returns>
    public static async Task<TR> Match<T, TR>(this Task<Option<T>> optionTask, Func<T, TR> some, Func<TR> none)
    {
        // The Option is awaited first and then matched synchronously, so some or none runs on
        // whatever thread resumed the await. The Match result becomes the task's result.
        return (await optionTask.ConfigureAwait(false)).Match(some, none);
    }

    /// <summary>
    /// Matches a task option with functions for Some and None cases, returning a task.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="optionTask">The task containing the Option to match.</param>
    /// <param name="some">The function to execute for Some case.</param>
    /// <param name="none">The function to execute for None case.</param>
    /// <returns>A Task containing the result of the matched function.</returns>
    public static async Task Match<T>(this Task<Option<T>> optionTask, Func<T, Task> some, Func<Task> none)
    {
        // Same shape as the Task<TR> overload, but for functions that return no result. Match
        // returns the chosen function's Task, and awaiting it means this method completes only
        // after that function has finished.
        await (await optionTask.ConfigureAwait(false)).Match(some, none).ConfigureAwait(false);
    }

    /// <summary>
    /// Matches a task option with functions for Some and None cases, returning a task.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="optionTask">The task containing the Option to match.</param>
    /// <param name="some">The function to execute for Some case.</param>
    /// <param name="none">The function to execute for None case.</param>
    /// <returns>A Task containing the result of the matched function.</returns>
    public static async Task Match<T>(this Task<Option<T>> optionTask, Action<T> some, Action none)
    {
        (await optionTask.ConfigureAwait(false)).Match(some, none);
    }

    /// <summary>
    /// Matches a task option with a function for the Some case, returning a task. Executes regardless of the Option's state.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="optionTask">The task containing the Option to match.</param>
    /// <param name="all">The function to execute regardless of the Option's state.</param>
    /// <returns>A Task containing the result of the matched function.</returns>
    public static async Task MatchAll<T>(this Task<Option<T>> optionTask, Func<Task> all)
    {
        // The Option is awaited and then discarded. The await still matters: all must start only
        // after the source completes, and a faulted source throws here, so all never runs.
        await optionTask.ConfigureAwait(false);
        // all is called the same way whether the Option was Some or None. Its task is awaited, so
        // when this method completes, all has finished.
        await all().ConfigureAwait(false);
    }

    /// <summary>
    /// Matches a task option with a function for the Some case, returning a result. Executes regardless of the Option's state.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="optionTask">The task containing the Option to match.</param>
    /// <param name="all">The function to execute regardless of the Option's state.</param>
    /// <returns>The result of the matched function.</returns>
    public static async Task MatchAll<T>(this Task<Option<T>> optionTask, Action all)
    {
        // As in the Func<Task> overload, awaiting first runs all after the source and skips it
        // when the source faults.
        await optionTask.ConfigureAwait(false);
        // Runs synchronously on the resumed thread. The value, if any, is never passed to all.
        all();
    }

    /// <summary>
    /// Executes an action if the Option is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="this">The Option to check.</param>
    /// <param name="none">The action to execute if the Option is None.</param>
    /// <returns>The original Option.</returns>
    public static Option<T> IfNone<T>(this Option<T> @this, Action none)
    {
        // Only the None case invokes none, and a Some passes through untouched. An exception from
        // none propagates, and then the Option is not returned.
        if (!@this.IsSome) none();
        // Returning the same Option lets this call sit in the middle of a fluent chain, for
        // example opt.IfNone(log).Map(f).
        return @this;
    }

    /// <summary>
    /// Executes a function asynchronously if the Option is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="this">The Option to check.</param>
    /// <param name="none">The function to execute asynchronously if the Option is None.</param>
    /// <returns>The original Option.</returns>
    public static async Task<Option<T>> IfNone<T>(this Option<T> @this, Func<Task> none)
    {
        // none is awaited before returning, so the caller gets the Option only after the None
        // handler's task completes. For Some, no task is created at all.
        if (!@this.IsSome) await none();
        return @this;
    }

    /// <summary>
    /// Asynchronously executes a function if the Option within the task is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="optionTask">The task containing the Option to check.</param>
    /// <param name="none">The function to execute asynchronously if the Option is None.</param>
    /// <returns>The original Option wrapped in a Task.</returns>
    public static async Task<Option<T>> IfNone<T>(this Task<Option<T>> optionTask, Func<Task> none)
    {
        // The source Option is awaited once and kept in opt, so the same instance is both tested
        // and returned.
        var opt = await optionTask.ConfigureAwait(false);
        // none runs only for None. Its task is awaited, so an exception it raises faults the
        // returned task.
        if (!opt.IsSome) await none().ConfigureAwait(false);
        return opt;
    }

    /// <summary>
    /// Asynchronously executes an action if the Option within the task is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="optionTask">The task containing the Option to check.</param>
    /// <param name="none">The action to execute if the Option is None.</param>
    /// <returns>The original Option wrapped in a Task.</returns>
    public static async Task<Option<T>> IfNone<T>(this Task<Option<T>> optionTask, Action none)
    {
        // After the await, the work goes to the synchronous IfNone, which runs none for None and
        // returns the same Option.
        return (await optionTask.ConfigureAwait(false)).IfNone(none);
    }

    /// <summary>
    /// Gets the value of the Option or a default value if the Option is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="opt">The Option to check.</param>
    /// <param name="defaultValue">The default value to return if the Option is None.</param>
    /// <returns>The value of the Option or the default value.</returns>
    public static T GetOrElse<T>(this Option<T> opt, T defaultValue)
    {
        // Match returns the value unchanged for Some and the supplied default for None. The caller
        // evaluates defaultValue before the call, even when it goes unused; the Func overload
        // defers that work. Example: Some(5).GetOrElse(0) is 5, and None.GetOrElse(0) is 0.
        return opt.Match(t => t, () => defaultValue);
    }

    /// <summary>
    /// Gets the value of the Option or a default value if the Option is None.
    /// </summary>
    public static Task<T> GetOrElse<T>(this Task<Option<T>> opt, T defaultValue) => opt.Match(t => t, () => defaultValue);

    /// <summary>
    /// Gets the value of the Option or a default value if the Option is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="opt">The Option to check.</param>
    /// <param name="fallback">The function to provide a default value if the Option is None.</param>
    /// <returns>The value of the Option or the default value.</returns>
    public static T GetOrElse<T>(this Option<T> opt, Func<T> fallback)
    {
        // Checked up front, so a null fallback fails at once, even when the Option is Some and
        // fallback would never run.
        ArgumentNullException.ThrowIfNull(fallback);
        // fallback is passed straight to Match as the None branch, so it is invoked only for None
        // and at most once per call.
        return opt.Match(t => t, fallback);
    }

    /// <summary>
    /// Gets the value of the Option or a default value if the Option is None.
    /// </summary>
    public static Task<T> GetOrElse<T>(this Task<Option<T>> opt, Func<T> fallback) => opt.Match(t => t, fallback);

    /// <summary>
    /// Unwraps the Option or throws an exception if the Option is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="this">The Option to unwrap.</param>
    /// <returns>The value of the Option.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the Option is None.</exception>
    public static T Unwrap<T>(this Option<T> @this) => @this.Match(some => some, () => throw new InvalidOperationException());

    /// <summary>
    /// Unwraps the Option within a task or throws an exception if the Option is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="optionTask">The task containing the Option to unwrap.</param>
    /// <returns>The value of the Option.</returns>
    /// <exception cref="InvalidOperationException">Thrown when the Option is None.</exception>
    [Obsolete("Не рекомендуется использовать из-за потери трассировки стека в случае исключения. " +
              "Рекомендуется использовать GetOrElse<T>(this Task<Option<T>> opt, Func<T> fallback).")]
    public static async Task<T> Unwrap<T>(this Task<Option<T>> optionTask)
    {
        // The synchronous Unwrap runs after the await. When the Option is None, its
        // InvalidOperationException is thrown inside this async method, so it is carried by the
        // returned task and not thrown at the call site.
        return (await optionTask.ConfigureAwait(false)).Unwrap();
    }

    /// <summary>
    /// Unwraps the Option and returns its value, or throws an exception produced by the provided factory if the Option is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="this">The Option to unwrap.</param>
    /// <param name="exceptionFactory">A factory function that produces the exception to throw when the Option is None.</param>
    /// <returns>The value of the Option.</returns>
    /// <exception cref="Exception">The exception produced by <paramref name="exceptionFactory"/> when the Option is None.</exception>
    public static T ValueOrThrow<T>(this Option<T> @this, Func<Exception> exceptionFactory) => @this.Match(some => some, () => throw exceptionFactory());

    /// <summary>
    /// Unwraps the Option within a task and returns its value, or throws an exception produced by the provided factory if the Option is None.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <param name="optionTask">The task containing the Option to unwrap.</param>
    /// <param name="exceptionFactory">A factory function that produces the exception to throw when the Option is None.</param>
    /// <returns>The value of the Option wrapped in a Task.</returns>
    /// <exception cref="Exception">The exception produced by <paramref name="exceptionFactory"/> when the Option is None.</exception>
    [Obsolete("Не рекомендуется использовать из-за потери трассировки стека в случае исключения. " +
              "Рекомендуется использовать GetOrElse<T>(this Task<Option<T>> opt, Func<T> fallback).")]
    public static async Task<T> ValueOrThrow<T>(this Task<Option<T>> optionTask, Func<Exception> exceptionFactory)
    {
        // exceptionFactory is called only when the awaited Option is None. The exception it builds
        // is thrown inside this async method, so it faults the returned task and appears when the
        // caller awaits that task.
        return (await optionTask.ConfigureAwait(false)).ValueOrThrow(exceptionFactory);
    }
    
    /// <summary>
    /// Executes an asynchronous function on the value of an Option within a task if the Option is Some.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The return type of the function.</typeparam>
    /// <param name="task">The task containing the Option.</param>
    /// <param name="func">The asynchronous function to execute.</param>
    /// <returns>A Task containing the result of the function.</returns>
    public static async Task<Option<TR>> Bind<T, TR>(this Task<Option<T>> task, Func<T, Task<Option<TR>>> func)
    {
        // For Some, Match calls func and returns its task. For None, it returns an
        // already-completed task holding None, so func is never called. The cast makes
        // Task.FromResult build a Task<Option<TR>>, which matches the Some branch's type. The
        // outer await unwraps whichever task was chosen.
        return await (await task.ConfigureAwait(false)).Match(func, () => Task.FromResult((Option<TR>)Prelude.None)).ConfigureAwait(false);
    }

    /// <summary>
    /// Executes a synchronous function on the value of an Option within a task if the Option is Some.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The return type of the function.</typeparam>
    /// <param name="task">The task containing the Option.</param>
    /// <param name="func">The synchronous function to execute.</param>
    /// <returns>A Task containing the result of the function.</returns>
    public static async Task<Option<TR>> Bind<T, TR>(this Task<Option<T>> task, Func<T, Option<TR>> func)
    {
        // func returns an Option itself, so its result is passed back as-is with no double
        // wrapping. A None source and a None from func both end as None.
        return (await task.ConfigureAwait(false)).Match(func, () => Prelude.None);
    }

    /// <summary>
    /// Executes an asynchronous function on the value of an Option if the Option is Some.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The return type of the function.</typeparam>
    /// <param name="option">The Option.</param>
    /// <param name="func">The asynchronous function to execute.</param>
    /// <returns>A Task containing the result of the function.</returns>
    public static Task<Option<TR>> Bind<T, TR>(this Option<T> option, Func<T, Task<Option<TR>>> func)
    {
        // This method is not async: the chosen task is returned directly, with no extra state
        // machine. As a result, an exception that func throws synchronously, before it produces a
        // task, escapes this call instead of being stored in a task.
        return option.Match(func, () => Task.FromResult((Option<TR>)Prelude.None));
    }

    /// <summary>
    /// Maps the value of an Option using a transformation function.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The return type of the transformation function.</typeparam>
    /// <param name="opt">The Option to be mapped.</param>
    /// <param name="func">The transformation function.</param>
    /// <returns>The mapped Option.</returns>
    public static Option<TR> Map<T, TR>(this Option<T> opt, Func<T, TR> func)
    {
        // The Some value goes through func, and the result becomes an Option<TR> through the
        // implicit conversion. For None, func is not called. Example: Some(2).Map(x => x * 10)
        // gives the Option converted from 20.
        return opt.Match(t => (Option<TR>)func(t), () => Prelude.None);
    }

    /// <summary>
    /// Maps the value of an Option using a transformation function.
    /// </summary>
    public static Option<TR> Map<T, TR>(this Option<T> opt, Func<T, TR?> func) where TR : struct
    {
        // This overload is for functions that return a nullable struct, so the result is
        // flattened: a null from func becomes None instead of an Option that holds a nullable.
        return opt.Match(t =>
        {
            var r = func(t);
            // Example: Some("42").Map(s => int.TryParse(s, out var n) ? n : (int?)null) gives
            // Some(42). The input "x" gives None. A None source never calls func.
            return r.HasValue ? Prelude.Some(r.Value) : Prelude.None;
        }, () => Prelude.None);
    }

    /// <summary>
    /// Maps the value of an Option using an asynchronous transformation function.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The return type of the transformation function.</typeparam>
    /// <param name="task">The task containing the Option to be mapped.</param>
    /// <param name="func">The asynchronous transformation function.</param>
    /// <returns>The mapped Option.</returns>
    public static async Task<Option<TR>> Map<T, TR>(this Task<Option<T>> task, Func<T, Task<TR?>> func) where TR : struct
    {
        // The source is awaited once into x, which is both tested and unwrapped below.
        var x = await task.ConfigureAwait(false);
        // Returning early means that for a None source, func is never invoked and no task is
        // started.
        if (!x.IsSome) return Prelude.None;
        // x is known to be Some here, so the default branch of this Match never runs. Match is
        // simply how the value is read out before it is passed to func.
        var r = await func(x.Match(xt => xt, () => default)).ConfigureAwait(false);
        // A null from func's task becomes None, and a value becomes Some. Example: Some(1) with
        // func returning a task of (int?)null ends as None.
        return r.HasValue ? Prelude.Some(r.Value) : Prelude.None;
    }

    /// <summary>
    /// Maps the value of an Option using an asynchronous transformation function.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The return type of the transformation function.</typeparam>
    /// <param name="task">The task containing the Option to be mapped.</param>
    /// <param name="func">The asynchronous transformation function.</param>
    /// <returns>The mapped Option.</returns>
    public static async Task<Option<TR>> Map<T, TR>(this Task<Option<T>> task, Func<T, Task<TR>> func)
    {
        // The Some branch is an async lambda that awaits func and converts its TR to Option<TR>.
        // The None branch is a completed task holding None. The outer await then unwraps whichever
        // task Match returned.
        return await (await task.ConfigureAwait(false)).Match(async (v) => (Option<TR>)(await func(v).ConfigureAwait(false)),
            () => Task.FromResult((Option<TR>)Prelude.None));
    }

    /// <summary>
    /// Maps the value of an Option within a task using a transformation function.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The nullable structure of the transformation function.</typeparam>
    /// <param name="task">The task containing the Option to be mapped.</param>
    /// <param name="func">The transformation function.</param>
    /// <returns>The mapped Option.</returns>
    public static async Task<Option<TR>> Map<T, TR>(this Task<Option<T>> task, Func<T, TR?> func) where TR : struct
    {
        // Applies synchronous nullable-struct mapping after awaiting the source, mirroring the
        // plain Option overload.
        return (await task.ConfigureAwait(false)).Match(t =>
        {
            var r = func(t);
            // A null from func flattens to None and a value to Some, so the caller never sees a
            // nested nullable. Example: Some(0) mapped with x => x > 0 ? x : (int?)null gives
            // None.
            return r.HasValue ? Prelude.Some(r.Value) : Prelude.None;

        }, () => Prelude.None);
    }

    /// <summary>
    /// Maps the value of an Option within a task using a transformation function.
    /// </summary>
    /// <typeparam name="T">The type of the Option's value.</typeparam>
    /// <typeparam name="TR">The return type of the transformation function.</typeparam>
    /// <param name="task">The task containing the Option to be mapped.</param>
    /// <param name="func">The transformation function.</param>
    /// <returns>The mapped Option.</returns>
    public static async Task<Option<TR>> Map<T, TR>(this Task<Option<T>> task, Func<T, TR> func)
    {
        // func runs only for Some, and its result goes through the implicit conversion to
        // Option<TR>. None passes through without calling func.
        return (await task.ConfigureAwait(false)).Match(v => (Option<TR>)func(v), () => Prelude.None);
    }

    /// <summary>
    /// LINQ-операция для Option с трансформацией значения.
    /// </summary>
    /// <typeparam name="T">Тип исходного значения.</typeparam>
    /// <typeparam name="TResult">Тип результата преобразования.</typeparam>
    /// <param name="source">Исходный Option.</param>
    /// <param name="selector">Функция преобразования.</param>
    /// <returns>Новый Option с результатом преобразования.</returns>
    public static Option<TResult> Select<T, TResult>(this Option<T> source, Func<T, TResult> selector) => source.Map(selector);

    /// <summary>
    /// Асинхронная LINQ-операция для Task с Option.
    /// Позволяет делать <c>await</c> + Select без явного <c>.AsTask()</c>.
    /// </summary>
    public static Task<Option<TResult>> Select<T, TResult>(this Task<Option<T>> sourceTask, Func<T, TResult> selector) => sourceTask.Map(selector);

    /// <summary>
    /// LINQ SelectMany для Option.
    /// </summary>
    public static Option<TResult> SelectMany<T, TResult>(this Option<T> source, Func<T, Option<TResult>> bind)
        => source.Bind(bind);

    /// <summary>
    /// LINQ SelectMany для Option с проекцией результата в анонимный тип/объект.
    /// LINQ-операция для Option, соответствующая SelectMany с селектором результата.
    /// </summary>
    /// <typeparam name="T">Тип исходной монады.</typeparam>
    /// <typeparam name="TIntermediate">Тип промежуточного результата.</typeparam>
    /// <typeparam name="TResult">Тип конечного результата.</typeparam>
    /// <param name="source">Исходная монада Option.</param>
    /// <param name="bind">Функция, возвращающая новую монаду Option.</param>
    /// <param name="project">Функция для объединения результатов.</param>
    /// <returns>Объединённая монада Option.</returns>
    public static Option<TResult> SelectMany<T, TIntermediate, TResult>(
        this Option<T> source, Func<T, Option<TIntermediate>> bind, Func<T, TIntermediate, TResult> project) =>
        source.Bind(x => bind(x).Map(y => project(x, y)));

    /// <summary>
    /// Асинхронная LINQ-операция для Option, соответствующая SelectMany с селектором результата.
    /// </summary>
    /// <typeparam name="T">Тип исходной монады.</typeparam>
    /// <typeparam name="TIntermediate">Тип промежуточного результата.</typeparam>
    /// <typeparam name="TResult">Тип конечного результата.</typeparam>
    /// <param name="source">Исходная монада Option.</param>
    /// <param name="bind">Асинхронная функция, возвращающая задачу с новой монадой Option.</param>
    /// <param name="project">Функция для объединения результатов.</param>
    /// <returns>Задача, представляющая объединённую монаду Option.</returns>
    public static Task<Option<TResult>> SelectMany<T, TIntermediate, TResult>(
        this Option<T> source,
        Func<T, Task<Option<TIntermediate>>> bind,
        Func<T, TIntermediate, TResult> project) =>
            source.Bind(x => bind(x).Map(y => project(x, y)));

    /// <summary>
    /// Асинхронная LINQ-операция для Option, соответствующая SelectMany с селектором результата.
    /// </summary>
    /// <typeparam name="T">Тип исходной монады.</typeparam>
    /// <typeparam name="TIntermediate">Тип промежуточного результата.</typeparam>
    /// <typeparam name="TResult">Тип конечного результата.</typeparam>
    /// <param name="sourceTask">Задача, представляющая исходную монаду Option.</param>
    /// <param name="bind">Функция, возвращающая новую монаду Option.</param>
    /// <param name="project">Функция для объединения результатов.</param>
    /// <returns>Задача, представляющая объединённую монаду Option.</returns>
    public static Task<Option<TResult>> SelectMany<T, TIntermediate, TResult>(
        this Task<Option<T>> sourceTask, Func<T, Option<TIntermediate>> bind, Func<T, TIntermediate, TResult> project) =>
            sourceTask.Bind(x => bind(x).Map(y => project(x, y)));

    /// <summary>
    /// Асинхронная LINQ-операция для Option, соответствующая SelectMany с селектором результата.
    /// </summary>
    /// <typeparam name="T">Тип исходной монады.</typeparam>
    /// <typeparam name="TIntermediate">Тип промежуточного результата.</typeparam>
    /// <typeparam name="TResult">Тип конечного результата.</typeparam>
    /// <param name="sourceTask">Задача, представляющая исходную монаду Option.</param>
    /// <param name="bind">Асинхронная функция, возвращающая задачу с новой монадой Option.</param>
    /// <param name="project">Функция для объединения результатов.</param>
    /// <returns>Задача, представляющая объединённую монаду Option.</returns>
    public static Task<Option<TResult>> SelectMany<T, TIntermediate, TResult>(
        this Task<Option<T>> sourceTask,
        Func<T, Task<Option<TIntermediate>>> bind,
        Func<T, TIntermediate, TResult> project) =>
            sourceTask.Bind(x => bind(x).Map(y => project(x, y)));

    /// <summary>
    /// Преобразует коллекцию `Option{T}` в `Option{IEnumerable{T}}`.
    /// </summary>
    /// <typeparam name="TValue">The type of the values inside the Option list.</typeparam>
    /// <param name="results">The list of Options to sequence.</param>
    /// <returns>An Option containing a list of values if all Options are Some, or a single None otherwise.</returns>
    public static Option<IEnumerable<TValue>> Sequence<TValue>(this IEnumerable<Option<TValue>> results)
    {
        // When the source is an ICollection, its Count sizes the list up front to avoid regrowth.
        // Otherwise the empty collection expression is target-typed to a default List<TValue>. The
        // type check itself does not enumerate the source.
        var list = results is ICollection<Option<TValue>> coll ? new List<TValue>(coll.Count) : [];
        // The source is enumerated once and in order, so the gathered values keep their original
        // positions.
        foreach (var item in results)
        {
            // The first None stops the loop and discards the values gathered so far, and later
            // items are not enumerated at all. Example: [Some(1), None, Some(3)] gives None after
            // reading only two items.
            if (!item.IsSome) return Prelude.None;
            // None has already been ruled out, so Tap is what hands this item's value to list.Add.
            item.Tap(list.Add);
        }
        // When every item was Some, the filled list is returned through the implicit conversion to
        // Option<IEnumerable<TValue>>. An empty source skips the loop and returns its empty list
        // the same way.
        return list;
    }

    /// <summary>
    /// Applies a wrapped function to a wrapped argument, with a fallback. A missing function gives
    /// None, and none is not called. A present function with a missing argument returns whatever
    /// none produces, converted to Option&lt;TR&gt;. Example: Some(x =&gt; x + 1) with a None
    /// argument and none returning 0 gives the Option converted from 0.
    /// </summary>
    internal static Option<TR> ApplyOrElse<T, TR>(this Option<Func<T, TR>> @this, Option<T> arg, Func<TR> none)
    {
        // The explicit type argument on Match gives both branches the common return type
        // Option<TR>, so Prelude.Some, Prelude.None and the TR from none all convert to it.
        return @this.Match<Option<TR>>(
            func => arg.Match<Option<TR>>(val => Prelude.Some(func(val)), () => none()),
            () => Prelude.None);
    }

    /// <summary>
    /// func runs only when both the function and the argument are Some, and either one being None
    /// gives None. Example: Some(x =&gt; x * 2) applied to Some(4) gives Some(8). Applied to None,
    /// it gives None, and the function is not called.
    /// </summary>
    internal static Option<TR> Apply<T, TR>(this Option<Func<T, TR>> @this, Option<T> arg)
    {
        // The outer Match selects on the function and the inner one on the argument, so the
        // argument is inspected only when a function exists.
        return @this.Match<Option<TR>>(
            func => arg.Match<Option<TR>>(val => Prelude.Some(func(val)), () => Prelude.None),
            () => Prelude.None);
    }

    /// <summary>
    /// Выполняет действие, если Option содержит значение, и возвращает Option.
    /// </summary>
    /// <typeparam name="T">Тип значения в Option.</typeparam>
    /// <param name="task">Task содержащий Option, с которым будет выполняться операция.</param>
    /// <param name="func">Действие, которое будет выполнено, если Option содержит значение.</param>
    /// <returns>Task, представляющий Option после выполнения действия.</returns>
    public static Task<Option<T>> Tap<T>(this Task<Option<T>> task, Func<T, Task> func) =>
        task.Match<T, Option<T>>(t => TaskEx.Pure(func(t), Prelude.Some(t)), static () => Task.FromResult((Option<T>)Prelude.None));

    /// <summary>
    /// Выполняет действие, если Option содержит значение, и возвращает Option.
    /// </summary>
    /// <typeparam name="T">Тип значения в Option.</typeparam>
    /// <param name="task">Task содержащий Option, с которым будет выполняться операция.</param>
    /// <param name="func">Действие, которое будет выполнено, если Option содержит значение.</param>
    /// <returns>Task, представляющий Option после выполнения действия.</returns>
    public static Task<Option<T>> Tap<T>(this Task<Option<T>> task, Action<T> func) =>
        task.Match<T, Option<T>>(t => { func(t); return Task.FromResult(Prelude.Some(t)); }, static () => Task.FromResult((Option<T>)Prelude.None));

    /// <summary>
    /// Метод расширения для объекта Option<T>, который не производит никаких действий (не выбрасывает исключения) если Option имеет значение None.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="task">The Option object to ignore.</param>
    public static Task Ignore<T>(this Task<Option<T>> task) =>
        task.Match(static _ => Task.CompletedTask, static () => Task.CompletedTask);

    /// <summary>
    /// Возвращает текущий Option или другой Option, если текущий Option имеет значение None.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">текущий Option.</param>
    /// <param name="other">другой Option.</param>
    /// <returns>Новый Option с результатом преобразования.</returns>
    public static Option<T> OrElse<T>(this Option<T> @this, Option<T> other) =>
        @this.Match<Option<T>>(_ => @this, () => other);

    /// <summary>
    /// Возвращает текущий Option или генерирует другой Option, если текущий Option имеет значение None.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">текущий Option.</param>
    /// <param name="other">результат генератора возвращает другой Option.</param>
    /// <returns>Новый Option с результатом преобразования.</returns>
    public static Option<T> OrElse<T>(this Option<T> @this, Func<Option<T>> other) =>
        @this.Match<Option<T>>(_ => @this, other);

    /// <summary>
    /// Возвращает текущий Option или генерирует другой Option асинхронно, если текущий Option имеет значение None.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">текущий Option.</param>
    /// <param name="other">результат генератора возвращает другой Option.</param>
    /// <returns>Новый Option с результатом преобразования.</returns>
    public static Task<Option<T>> OrElse<T>(this Task<Option<T>> @this, Func<Option<T>> other) =>
        @this.Match<T, Option<T>>(_ => @this, () => Task.FromResult(other()));

    /// <summary>
    /// Выполняет действие, в зависимости от условия, и возвращает Option.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option object.</param>
    /// <param name="predicate">The condition to evaluate.</param>
    /// <param name="then">The action to perform if the condition is true.</param>
    /// <param name="otherwise">The action to perform if the condition is false.</param>
    /// <returns>The original Option object.</returns>
    public static Option<T> IfElse<T>(this Option<T> @this, Func<T, bool> predicate, Action<T> then, Action<T> otherwise) =>
        @this.Tap(t => { if (predicate(t)) then(t); else otherwise(t); });

    /// <summary>
    /// Выполняет действие, в зависимости от условия, и возвращает Option.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option object.</param>
    /// <param name="predicate">The condition to evaluate.</param>
    /// <param name="then">The action to perform if the condition is true.</param>
    /// <param name="otherwise">The action to perform if the condition is false.</param>
    /// <returns>The original Option object.</returns>
    public static Task<Option<T>> IfElse<T>(this Task<Option<T>> @this, Func<T, bool> predicate, Action<T> then, Action<T> otherwise) =>
        @this.Tap(t => { if (predicate(t)) then(t); else otherwise(t); });

    /// <summary>
    /// Выполняет действие, в зависимости от условия, и возвращает Option.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option object.</param>
    /// <param name="predicate">The condition to evaluate.</param>
    /// <param name="then">The action to perform if the condition is true.</param>
    /// <param name="otherwise">The action to perform if the condition is false.</param>
    /// <returns>The original Option object wrapped in a Task.</returns>
    public static Task<Option<T>> IfElse<T>(this Option<T> @this, Func<T, bool> predicate, Func<T, Task> then, Func<T, Task> otherwise) =>
        @this.Tap(async t => { if (predicate(t)) await then(t); else await otherwise(t); });

    /// <summary>
    /// Выполняет действие, в зависимости от условия, и возвращает Option.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option object.</param>
    /// <param name="predicate">The condition to evaluate.</param>
    /// <param name="then">The action to perform if the condition is true.</param>
    /// <param name="otherwise">The action to perform if the condition is false.</param>
    /// <returns>The original Option object wrapped in a Task.</returns>
    public static Task<Option<T>> IfElse<T>(this Task<Option<T>> @this, Func<T, bool> predicate, Func<T, Task> then, Func<T, Task> otherwise) =>
        @this.Tap(t => predicate(t) ? then(t) : otherwise(t));

    /// <summary>
    /// Applies a predicate to the value of an Option and performs an action if the predicate returns true.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option to apply the predicate and action to.</param>
    /// <param name="predicate">The predicate function to apply to the value.</param>
    /// <param name="then">The action to perform if the predicate returns true.</param>
    /// <returns>The original Option.</returns>
    public static Option<T> If<T>(this Option<T> @this, Func<T, bool> predicate, Action<T> then) =>
        @this.Tap(t => { if (predicate(t)) then(t); });

    /// <summary>
    /// Applies a predicate to the value of an Option and performs an asynchronous action if the predicate returns true.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option to apply the predicate and asynchronous action to.</param>
    /// <param name="predicate">The predicate function to apply to the value.</param>
    /// <param name="then">The asynchronous action to perform if the predicate returns true.</param>
    /// <returns>The original Option.</returns>
    public static Task<Option<T>> If<T>(this Task<Option<T>> @this, Func<T, bool> predicate, Func<T, Task> then) =>
        @this.Tap(t => predicate(t) ? then(t) : Task.CompletedTask);

    /// <summary>
    /// Converts an Option to a Task containing that Option, applies a predicate to the value of an Option,
    /// and performs an action if the predicate returns true.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option to apply the predicate and action to.</param>
    /// <param name="predicate">The predicate function to apply to the value.</param>
    /// <param name="then">The action to perform if the predicate returns true.</param>
    /// <returns>A Task representing the original Option.</returns>
    public static Task<Option<T>> If<T>(this Task<Option<T>> @this, Func<T, bool> predicate, Action<T> then) =>
        @this.Tap(t => { if (predicate(t)) then(t); });

    /// <summary>
    /// Converts an Option to a Task containing that Option, applies a predicate to the value of an Option,
    /// and performs an action if the predicate returns true.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option to apply the predicate and action to.</param>
    /// <param name="predicate">The predicate function to apply to the value.</param>
    /// <param name="then">The action to perform if the predicate returns true.</param>
    /// <returns>A Task representing the original Option.</returns>
    public static Task<Option<T>> If<T>(this Task<Option<T>> @this, Func<T, Task<bool>> predicate, Action<T> then) =>
        @this.Tap(async t => { if (await predicate(t)) then(t); });

    /// <summary>
    /// Applies a predicate to the value of an Option asynchronously and performs an action if the predicate returns true.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option to apply the predicate and action to.</param>
    /// <param name="predicate">The predicate function to apply to the value asynchronously.</param>
    /// <param name="then">The action to perform if the predicate returns true.</param>
    /// <returns>A task that represents the completion of the action and returns the original Option.</returns>
    public static Task<Option<T>> If<T>(this Option<T> @this, Func<T, bool> predicate, Func<T, Task> then) =>
        @this.Tap(async t => { if (predicate(t)) await then(t); });

    /// <summary>
    /// Applies a predicate to the value of an Option asynchronously and performs an action if the predicate returns true.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the Option.</typeparam>
    /// <param name="this">The Option to apply the predicate and action to.</param>
    /// <param name="predicate">The predicate function to apply to the value asynchronously.</param>
    /// <param name="then">The action to perform if the predicate returns true.</param>
    /// <returns>A task that represents the completion of the action and returns the original Option.</returns>
    public static Task<Option<T>> If<T>(this Option<T> @this, Func<T, Task<bool>> predicate, Func<T, Task> then) =>
        @this.Tap(async t => { if (await predicate(t)) await then(t); });

    /// <summary>
    /// Метод расширения для фильтрации Option по асинхронному предикату.
    /// </summary>
    public static Task<Option<T>> Where<T>(this Option<T> @this, Func<T, Task<bool>> predicate) =>
        @this.Match(async t => await predicate(t).ConfigureAwait(false) ? @this : Prelude.None, () => Task.FromResult((Option<T>)Prelude.None));

    /// <summary>
    /// Метод расширения для асинхронной фильтрации задач Option (обёрнутых в Task) по асинхронному предикату.
    /// </summary>
    public static Task<Option<T>> Where<T>(this Task<Option<T>> @this, Func<T, Task<bool>> predicate) => @this.Match<T, Option<T>>(async t => await predicate(t).ConfigureAwait(false)
        ? await @this.ConfigureAwait(false)
        : Prelude.None, () => Task.FromResult((Option<T>)Prelude.None));

    /// <summary>
    /// Метод расширения для синхронной фильтрации задач Option (обёрнутых в Task) по синхронному предикату.
    /// </summary>
    public static Task<Option<T>> Where<T>(this Task<Option<T>> @this, Func<T, bool> predicate) =>
        @this.Match<T, Option<T>>(async t => predicate(t) ? await @this.ConfigureAwait(false) : Prelude.None, () => Task.FromResult((Option<T>)Prelude.None));

    /// <summary>
    /// Преобразует объект Option в объект Result.
    /// </summary>
    /// <typeparam name="T">Тип значения, содержащегося в Option и Result.</typeparam>
    /// <param name="option">Option, который нужно преобразовать.</param>
    /// <param name="errorFactory">Функция, создающая исключение, если Option не содержит значения.</param>
    /// <returns>Result с указанным значением или исключением, которое соответствует состоянию Option.</returns>
    public static Result<T> ToResult<T>(this Option<T> option, Func<Exception> errorFactory) =>
        option.Match<Result<T>>(Prelude.Ok, () => Prelude.Failure(errorFactory()));

    /// <summary>
    /// Converts an `Option{T}` to a `Result{T}` by returning an exception if the option is None.
    /// </summary>
    /// <typeparam name="T">The type of the value contained in the option and result.</typeparam>
    /// <param name="option">The option to convert.</param>
    /// <returns>A `Result{T}` containing the original value if the option is `Some`, or an exception if it is `None`.</returns>
    public static Result<T> ToResult<T>(this Option<T> option) =>
        option.Match<Result<T>>(Prelude.Ok, () => Prelude.Failure(new InvalidOperationException()));

    /// <summary>
    /// Метод расширения для асинхронного преобразования Option, обёрнутого в Task, в Result.
    /// </summary>
    public static async Task<Result<T>> ToResult<T>(this Task<Option<T>> optionTask, Func<Exception> errorFactory)
    {
        // Awaits the Option, then hands it to the synchronous ToResult. errorFactory therefore
        // runs only for None, and the exception it builds is wrapped in a failure Result instead
        // of being thrown.
        return (await optionTask.ConfigureAwait(false)).ToResult(errorFactory);
    }
}
