/*
 * Lets a pipeline of steps over Result values, awaited or not, be written as one chain, where each
 * step runs only while the result is still a success and a failure's exception is carried on
 * untouched. Bind, Map, Tap, OnFailure, Finally, Match and Ensure each await the source first and
 * then branch on IsFailed. The Select and SelectMany overloads are built from Bind and Map, so
 * LINQ query syntax compiles over Result and Task of Result. For example, in from a in GetA() from
 * b in GetB(a) select a + b, GetB never runs if GetA failed. Sequence and Aggregate fold many
 * results into one and stop at the first failure.
 */
using static FunctionalProgramming.Prelude;

namespace FunctionalProgramming;

#nullable enable
// ReSharper disable all
public static class ResultExtensions
{
    /// <summary>
    /// Chains asynchronous operations that return a `Task<Result<TResult>>` after the operation which returns a `Task<Result<TValue>>`. The Result::End
    /// will be skipped if Result::End is an failure. If Result::End is success, the result returned from `func` is returned.
    /// If the asynchronous operation returns a failure, the failure object is returned.
    /// </summary>
    /// <param name="resultTask">The asynchronous Result type</param>
    /// <param name="func">The delegate to execute if Result<> is success</param>
    /// <param name="token">an instance of CancellationToken object</param>
    /// <typeparam name="TValue">The type of the source asynchronous result to to chain operations after</typeparam>
    /// <typeparam name="TResult">The type of the result to produce after the asynchronous chaining</typeparam>
    public static async Task<Result<TResult>> Bind<TValue, TResult>(this Task<Result<TValue>> resultTask,
        Func<TValue, Task<Result<TResult>>> func, CancellationToken token = default)
    {
        // The token is checked only once, before the source is awaited, so a cancellation
        // requested while awaiting or while func runs is not seen here. Returning an exception
        // where a Result is expected compiles through Result's implicit conversion from Exception,
        // and every early failure return in this class uses it.
        if (token.IsCancellationRequested)
            return new OperationCanceledException();

        // ConfigureAwait(false) lets the rest of the method resume on any thread, so func must not
        // depend on the caller's synchronization context.
        var result = await resultTask.ConfigureAwait(false);


        // A failure short-circuits: its Error is returned as a Result<TResult> and func is never
        // called. On success, func's own Result, success or failure, becomes the outcome. An
        // exception thrown by func is not caught here and faults the returned task.
        return result.IsFailed ? result.Error : await func(result.Value).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Chains operations that return a `Result<TResult>` after the operation which returns a `Task<Result<TValue>>`. The Result::End
    /// will be skipped if Result::End is an failure. If Result::End is success, the result returned from `func` is returned.
    /// If the asynchronous operation returns a failure, the failure object is returned.
    /// </summary>
    /// <param name="resultTask">The asynchronous Result type</param>
    /// <param name="func">The delegate to execute if Result<> is success</param>
    /// <param name="token">an instance of CancellationToken object</param>
    /// <typeparam name="TValue">The type of the source asynchronous result to to chain operations after</typeparam>
    /// <typeparam name="TResult">The type of the result to produce after the asynchronous chaining</typeparam>
    public static async Task<Result<TResult>> Bind<TValue, TResult>(this Task<Result<TValue>> resultTask,
        Func<TValue, Result<TResult>> func, CancellationToken token = default)
    {
        // This is the same single check made before the await as in the async overload; after it,
        // the token never changes the outcome.
        if (token.IsCancellationRequested)
            return new OperationCanceledException();

        var result = await resultTask.ConfigureAwait(false);

        // Unlike Map, func is invoked directly with no TryCatch around it, so an exception it
        // throws propagates out of the returned task.
        return result.IsFailed ? result.Error : func(result.Value);
    }
    
    /// <summary>
    /// Maps the result value to a new form if succcessful and returns a task of the new Result<> value.
    /// </summary>
    /// <param name="resultTask">The asynchronous result to map</param>
    /// <param name="func">The delegate that carries the mapping function</param>
    /// <param name="token">an instance of CancellationToken object</param>
    /// <typeparam name="TValue">The type of the source asynchronous result</typeparam>
    /// <typeparam name="TResult">The type of the result to produce after the mapping</typeparam>
    public static async Task<Result<TResult>> Map<TValue, TResult>(this Task<Result<TValue>> resultTask,
        Func<TValue, Task<TResult>> func, CancellationToken token = default)
    {
        // Cancellation is checked once here, and the same token is also handed to TryCatch
        // together with the async mapper.
        if (token.IsCancellationRequested)
            return new OperationCanceledException();

        var result = await resultTask.ConfigureAwait(false);

        // The mapper returns a plain value and not a Result, so its Task<TResult> is passed to
        // Prelude's TryCatch, whose Result<TResult> is returned on success. A failure skips the
        // mapper: a failed Result<int> with error e maps to a failed Result<string> holding the
        // same e.
        return result.IsFailed ? result.Error : await TryCatch(() => func(result.Value), token).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Maps the result value to a new form if succcessful.
    /// </summary>
    /// <param name="resultTask">The asynchronous result to map</param>
    /// <param name="func">The delegate that carries the mapping function</param>
    /// <param name="token">an instance of CancellationToken object</param>
    /// <typeparam name="TValue">The type of the source asynchronous result</typeparam>
    /// <typeparam name="TResult">The type of the result to produce after the mapping</typeparam>
    public static async Task<Result<TResult>> Map<TValue, TResult>(this Task<Result<TValue>> resultTask,
        Func<TValue, TResult> func, CancellationToken token = default)
    {
        // This is the synchronous-mapper variant. It makes the same cancellation check, but no
        // token is passed on to TryCatch.
        if (token.IsCancellationRequested)
            return new OperationCanceledException();

        var result = await resultTask.ConfigureAwait(false);

        // The mapper is wrapped in a lambda handed to TryCatch rather than invoked here, so
        // TryCatch produces the Result<TResult>. This overload is also what the projections in the
        // Select and SelectMany overloads over a task of Result go through.
        return result.IsFailed ? result.Error : TryCatch(() => func(result.Value));
    }
    
    /// <summary>
    /// Maps the result value to a new form if succcessful.
    /// </summary>
    /// <param name="source">The source result</param>
    /// <param name="selector">The delegate that carries the mapping function</param>
    public static Result<TResult> Select<T, TResult>(this Result<T> source, Func<T, TResult> selector) => source.Map(selector);

    /// <summary>
    /// Maps the result value to a new form if succcessful.
    /// </summary>
    /// <param name="sourceTask">The async source result</param>
    /// <param name="selector">The delegate that carries the mapping function</param>
    public static Task<Result<TResult>> Select<T, TResult>(this Task<Result<T>> sourceTask, 
        Func<T, TResult> selector) 
        => sourceTask.Map(selector);

    // ReSharper disable UnusedParameter.Global
    /// <summary>
    /// Binds the result to a new form if succcessful.
    /// </summary>
    /// <param name="source">The source result</param>
    /// <param name="bind">The delegate that carries the mapping function</param>
    public static Result<TResult> SelectMany<T, TResult>(this Result<T> source, Func<T, Result<TResult>> bind) => 
        source.Bind(bind);

    /// <summary>
    /// Binds the result to a new form if succcessful.
    /// </summary>
    /// <param name="source">The source result</param>
    /// <param name="bind">The delegate that carries the mapping function</param>
    /// <param name="project">The delegate that carries the projection function</param>
    public static Result<TResult> SelectMany<T, TIntermediate, TResult>(this Result<T> source, Func<T, Result<TIntermediate>> bind,
        Func<T, TIntermediate, TResult> project) =>
        source.Bind(x => bind(x).Map(y => project(x, y)));
    
    /// <summary>
    /// Binds the result to a new form if succcessful.
    /// </summary>
    /// <param name="source">The source result</param>
    /// <param name="bind">The delegate that carries the mapping function</param>
    /// <param name="project">The delegate that carries the projection function</param>
    public static Task<Result<TResult>> SelectMany<T, TIntermediate, TResult>(this Result<T> source, 
        Func<T, Task<Result<TIntermediate>>> bind,
        Func<T, TIntermediate, TResult> project) =>
        source.Bind(x => bind(x).Map(y => project(x, y)));
    
    /// <summary>
    /// Binds the result to a new form if succcessful.
    /// </summary>
    /// <param name="sourceTask">The async source result</param>
    /// <param name="bind">The delegate that carries the mapping function</param>
    /// <param name="project">The delegate that carries the projection function</param>
    public static Task<Result<TResult>> SelectMany<T, TIntermediate, TResult>(this Task<Result<T>> sourceTask, 
        Func<T, Result<TIntermediate>> bind,
        Func<T, TIntermediate, TResult> project) =>
        sourceTask.Bind(x => bind(x).Map(y => project(x, y)));
    
    /// <summary>
    /// Binds the result to a new form if succcessful.
    /// </summary>
    /// <param name="sourceTask">The async source result</param>
    /// <param name="bind">The delegate that carries the mapping function</param>
    /// <param name="project">The delegate that carries the projection function</param>
    public static Task<Result<TResult>> SelectMany<T, TIntermediate, TResult>(this Task<Result<T>> sourceTask, 
        Func<T, Task<Result<TIntermediate>>> bind,
        Func<T, TIntermediate, TResult> project) =>
        sourceTask.Bind(x => bind(x).Map(y => project(x, y)));
    // ReSharper restore UnusedParameter.Global

    /// <summary>
    /// Maps the result value to a new form if succcessful and returns a task of the new Result<> value.
    /// </summary>
    /// <param name="result">The result to map</param>
    /// <param name="func">The delegate that carries the mapping function</param>
    /// <param name="token">an instance of CancellationToken object</param>
    /// <typeparam name="TValue">The type of the source result</typeparam>
    /// <typeparam name="TResult">The type of the result to produce after the mapping</typeparam>
    public static async Task<Result<TResult>> Map<TValue, TResult>(this Result<TValue> result,
        Func<TValue, Task<TResult>> func, CancellationToken token = default)
    {
        // This maps an already-available Result with an async mapper. Because the method is async,
        // a cancelled token or a failed input still comes back as a completed task of a failed
        // Result rather than as a thrown exception.
        if (token.IsCancellationRequested)
            return new OperationCanceledException();

        // The failure branch reaches no await, so a failed input completes synchronously with its
        // original Error.
        return result.IsFailed
            ? result.Error
            : await TryCatch(() => func(result.Value), token).ConfigureAwait(false);
    }

    /// <summary>
    /// Pattern matches the success and the failure of the result and executes the appropriate delegate to the type of an sync action.
    /// </summary>
    /// <param name="resultTask">The task of a Result</param>
    /// <param name="ok">The delegate when the result is success</param>
    /// <param name="failure">The delegate when the result is failure</param>
    /// <param name="token">An instance of CancellationToken</param>
    /// <typeparam name="T">The type of the Result</typeparam>
    public static async Task Match<T>(this Task<Result<T>> resultTask, Func<T, Task> ok,
        Func<Exception, Task> failure, CancellationToken token = default)
    {
        // When cancelled, failure receives a new OperationCanceledException and resultTask is
        // never awaited, so its outcome, including any exception it holds, goes unobserved here.
        if (token.IsCancellationRequested)
        {
            await failure(new OperationCanceledException());
            // Returning early keeps ok from running once the cancellation path has been handled.
            return;
        }

        var result = await resultTask.ConfigureAwait(false);

        // Exactly one delegate runs, and its task is awaited, so the returned Task finishes only
        // after that delegate's work does.
        if (result.IsFailed)
            await failure(result.Error);
        else
            await ok(result.Value);
    }
    
    /// <summary>
    /// Pattern matches the success and the failure of the result and executes the appropriate delegate to the type of an value-type result delegate.
    /// </summary>
    /// <param name="resultTask">The task of a Result</param>
    /// <param name="ok">The delegate when the result is success</param>
    /// <param name="failure">The delegate when the result is failure</param>
    /// <param name="token">An instance of CancellationToken</param>
    /// <typeparam name="T">The type of the Result</typeparam>
    /// <typeparam name="TR">The output type of the delegate</typeparam>
    public static async Task<TR> Match<T, TR>(this Task<Result<T>> resultTask, Func<T, Task<TR>> ok,
        Func<Exception, Task<TR>> failure, CancellationToken token = default)
    {
        // On cancellation, failure produces the TR, so callers get a value instead of a thrown
        // OperationCanceledException; resultTask is left unawaited.
        if (token.IsCancellationRequested)
            return await failure(new OperationCanceledException());

        var result = await resultTask.ConfigureAwait(false);
    
        // Both branches yield a TR, so this folds the result into one value. With ok = v =>
        // Task.FromResult(v * 2) and failure = _ => Task.FromResult(-1), a success of 3 gives 6
        // and any failure gives -1.
        return result.IsFailed ? await failure(result.Error) : await ok(result.Value);
    }

    /// <summary>
    /// Executes delegate if there is a failure
    /// </summary>
    /// <param name="resultTask">The task of a Result</param>
    /// <param name="failure">The delegate to execute if the Result is failure</param>
    /// <param name="token">An instance of CancellationToken</param>
    /// <typeparam name="T">The type of the Result</typeparam>
    public static async Task MatchError<T>(this Task<Result<T>> resultTask, Func<Exception, Task> failure,
        CancellationToken token = default)
    {
        // Unlike Match, this awaits resultTask before checking the token, so the source always
        // completes first.
        var result = await resultTask.ConfigureAwait(false);

        // A cancelled token takes precedence over the awaited outcome: failure gets an
        // OperationCanceledException even when the result succeeded or carried its own error.
        if (token.IsCancellationRequested)
        {
            await failure(new OperationCanceledException());
            return;
        }

        // There is no success branch, so on success nothing runs and the value is dropped.
        if (result.IsFailed)
            await failure(result.Error);
    }

    /// <summary>
    /// Aggregates a list of results to a list of results. This will only work the result is Ok.
    /// </summary>
    /// <param name="results">The input list of results</param>
    /// <typeparam name="TValue">The type of the values in the result list</typeparam>
    public static Result<IEnumerable<TValue>> Aggregate<TValue>(this IEnumerable<Result<IEnumerable<TValue>>> results)
    {
        // The inner sequences are flattened into one list: Ok([1,2]) followed by Ok([3]) gives
        // Ok([1,2,3]). An empty input gives a success holding an empty list.
        var list = new List<TValue>();
        
        foreach (var result in results)
        {
            // The first failure stops the loop and its Error is returned. Values gathered so far
            // are discarded, and later results are never enumerated.
            if (result.IsFailed)
                return result.Error;
            
            // AddRange copies the inner sequence now, so a lazy inner enumerable is evaluated
            // during this call.
            list.AddRange(result.Value);
        }

        // The list comes back as a success, and callers see it only through IEnumerable.
        return list;
    }

    /// <summary>
    /// Aggregates a list of results to a list of results. This will only work the result is Ok.
    /// </summary>
    /// <param name="results">The input list of results</param>
    /// <typeparam name="TValue">The type of the values in the result list</typeparam>
    public static Result<IEnumerable<TValue>> Sequence<TValue>(this IEnumerable<Result<TValue>> results)
    {
        // Capacity is preset only for an ICollection, whose Count is known without enumerating; an
        // array of 4 results gives capacity 4. The type test does not enumerate a lazy query, so
        // such a source is walked once, in the loop below.
        var list = new List<TValue>(results is ICollection<Result<TValue>> collection
            ? collection.Count
            : 0);
        
        foreach (var result in results)
        {
            // Like Aggregate, this fails fast. [Ok 1, Fail e, Ok 3] yields e, and the third
            // element is never evaluated.
            if (result.IsFailed)
                return result.Error;
            
            list.Add(result.Value);
        }

        // Every element succeeded, or there were none, so the values come back in input order as
        // one success.
        return list;
    }
    
    /// <summary>
    /// Executes a function that allows the acquirer to perform an async action before returning the value
    /// regardless of whether the acquisition succeeded or failed.
    /// </summary>
    /// <param name="task">non-null result task object</param>
    /// <param name="action">action delegate</param>
    /// <typeparam name="TValue">The type of the value in the result</typeparam>
    /// <returns>Task of Result</returns>
    public static async Task<Result<TValue>> Finally<TValue>(this Task<Result<TValue>> task, Func<Task> action)
    {
        // The source is awaited before action, so action never runs until the result exists. If
        // the source task faults, the exception propagates and action is skipped.
        var result = await task;

        // action runs for both success and failure results. An exception it throws faults the
        // returned task, and the result is lost.
        await action();

        // The same result is returned unchanged, so Finally can sit anywhere in a chain without
        // altering its outcome.
        return result;
    }
    
    /// <summary>
    /// Executes a function that allows the acquirer to perform an action before returning the value
    /// regardless of whether the acquisition succeeded or failed.
    /// </summary>
    /// <param name="task">non-null result task object</param>
    /// <param name="action">action delegate</param>
    /// <typeparam name="TValue">The type of the value in the result</typeparam>
    /// <returns>Task of Result</returns>
    public static async Task<Result<TValue>> Finally<TValue>(this Task<Result<TValue>> task, Action action)
    {
        var result = await task;

        // The order matches the async overload: await first, then run action, then return the
        // unchanged result.
        action();

        return result;
    }

    /// <summary>
    /// Executes a delegate after Result<> is confirmed success. 
    /// </summary>
    /// <param name="resultTask">The result to execute the on</param>
    /// <param name="action">The delegate to execute</param>
    /// <typeparam name="TValue">The type of the value in the result</typeparam>
    /// <returns>Task of Result</returns>
    public static async Task<Result<TValue>> Tap<TValue>(this Task<Result<TValue>> resultTask, Func<TValue, Task> action)
    {
        var result = await resultTask.ConfigureAwait(false);

        // Only a success triggers action; a failure passes through without calling it.
        if (result.IsOk)
            await action(result.Value).ConfigureAwait(false);

        // The result is returned as it is, so Tap adds a side effect without changing the chain.
        // An exception from action is not caught and faults the task.
        return result;
    }
    
    /// <summary>
    /// Executes a delegate after Result<> is confirmed success. 
    /// </summary>
    /// <param name="resultTask">The result to execute the on</param>
    /// <param name="action">The delegate to execute</param>
    /// <typeparam name="TValue">The type of the value in the result</typeparam>
    /// <returns>Task of Result</returns>
    public static async Task<Result<TValue>> Tap<TValue>(this Task<Result<TValue>> resultTask, Action<TValue> action)
    {
        var result = await resultTask.ConfigureAwait(false);

        // As in the async Tap, action sees only a success value.
        if (result.IsOk)
            action(result.Value);

        return result;
    }
    
    /// <summary>
    /// Executes a delegate if Result<> is a failure. 
    /// </summary>
    /// <param name="resultTask">The result to execute the on</param>
    /// <param name="failure">The delegate to execute</param>
    /// <typeparam name="T">The type of the value in the result</typeparam>
    /// <returns>Task of Result</returns>
    public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> resultTask, Func<Exception, Task> failure)
    {
        var result = await resultTask.ConfigureAwait(false);

        // This mirrors Tap: the callback runs only on failure and receives the stored Error.
        if (result.IsFailed)
            await failure(result.Error).ConfigureAwait(false);
        
        // The failed result is passed on, not swallowed, so later steps still see the failure.
        return result;
    }
    
    /// <summary>
    /// Executes a delegate if Result<> is a failure. 
    /// </summary>
    /// <param name="resultTask">The result to execute the on</param>
    /// <param name="failure">The delegate to execute</param>
    /// <typeparam name="T">The type of the value in the result</typeparam>
    /// <returns>Task of Result</returns>
    public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> resultTask, Action<Exception> failure)
    {
        var result = await resultTask.ConfigureAwait(false);

        // This is the synchronous twin: failure is invoked only for a failed result, and the
        // result is passed on unchanged.
        if (result.IsFailed)
            failure(result.Error);
        
        return result;
    }

    /// <summary>
    /// A convenience method that silently drop or ignores the result. This can be used in place of the discard symbol (_).
    /// </summary>
    /// <param name="task">The task to get a value from and ignore</param>
    /// <typeparam name="T">The type of the Result value</typeparam>
    /// <returns>void</returns>
    public static async Task Ignore<T>(this Task<Result<T>> task) => await task.ConfigureAwait(false); 

    /// <summary>
    /// Filters the result value based on a provided predicate. If the result is Ok and the value does not satisfy the predicate,
    /// the result will be converted to a Failure containing the exception generated from the error factory.
    /// </summary>
    /// <param name="result">The result to evaluate.</param>
    /// <param name="predicate">The predicate to evaluate the result value against.</param>
    /// <param name="errorFactory">A factory function to generate a meaningful error message in the result when the predicate fails.</param>
    /// <typeparam name="T">The result value type.</typeparam>
    /// <returns>A new Result<T> containing either the same value (if the predicate is satisfied) or an Error.</returns>
    public static Result<T> Ensure<T>(this Result<T> result, Func<T, bool> predicate, Func<Exception> errorFactory)
    {
        // On success, predicate is tested, and only if it returns false is errorFactory called to
        // build the new failure, so the factory costs nothing when the check passes. On failure,
        // neither delegate runs and the original error is kept. For example, with x => x > 0,
        // Ok(5) stays Ok(5) and Ok(-1) becomes a failure.
        return result.Match(
            value => predicate(value) ? result : Failure(errorFactory()),
            _ => result);
    }

    
    /// <summary>
    /// Filters the result value based on a provided predicate. If the result is Ok and the value does not satisfy the predicate,
    /// the result will be converted to a Failure containing the exception generated from the error factory.
    /// </summary>
    /// <param name="result">The task of result to evaluate.</param>
    /// <param name="predicate">The predicate to evaluate the result value against.</param>
    /// <param name="errorFactory">A factory function to generate a meaningful error message in the result when the predicate fails.</param>
    /// <typeparam name="T">The result value type.</typeparam>
    /// <returns>A new Result<T> containing either the same value (if the predicate is satisfied) or an Error.</returns>
    public static async Task<Result<T>> Ensure<T>(this Task<Result<T>> result, Func<T, bool> predicate, Func<Exception> errorFactory)
    {
        var res = await result.ConfigureAwait(false);
        
        // The source is awaited first and the synchronous Ensure does the rest, so both overloads
        // follow one rule.
        return res.Ensure(predicate, errorFactory);
    }
}
