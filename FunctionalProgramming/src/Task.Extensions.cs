/*
 * Adds continuation helpers to Task and Task<T> so that async steps read as one chain instead of
 * nested awaits. Each method that takes a source task awaits it before running the supplied
 * delegate. A faulted or cancelled source therefore rethrows at that await, and the delegate never
 * runs. Then and Peek sequence work after a value, and Apply joins a function task with an
 * argument task. Using and UsingAsync dispose the awaited object only after the delegate's work
 * ends. Return, AsTask and Pure lift values into tasks.
 */
using static FunctionalProgramming.Prelude;

namespace FunctionalProgramming;

/// <summary>
/// Extensions on <see cref="Task"/> and <see cref="Task{T}"/>.
/// </summary>
public static class TaskEx
{
    /// <summary>
    /// Replace the result of the Task with a constant value after awaiting the task.
    /// </summary>
    /// <param name="task">The task whose completion determines result.</param>
    /// <param name="input">The value to return after the task finishes.</param>
    /// <typeparam name="T">The type of the returned value.</typeparam>
    /// <returns>A <see cref="Task{T}"/> that completes with the provided value.</returns>
    public static async Task<T> Pure<T>(this Task task, T input)
    {
        // The task's completion, and any exception it holds, passes through first;
        // saveTask.Pure(42) yields 42 once the save finishes.
        await task.ConfigureAwait(false);
        // input is returned exactly as passed; the caller evaluated it before this method started.
        return input;
    }

    /// <summary>
    /// Asynchronous application (monadic apply circa) of a task-wrapped function to a task-wrapped argument.
    /// Waits for the function. Then waits for the argument. Then invokes the function result to produce the final task.
    /// </summary>
    /// <typeparam name="T">Argument type.</typeparam>
    /// <typeparam name="TR">Result type.</typeparam>
    /// <param name="f">Task containing an async function from <typeparamref name="T"/> to a task of <typeparamref name="TR"/>.</param>
    /// <param name="arg">Task containing the argument value.</param>
    /// <returns>A task that completes with the result of invoking the function with the awaited argument.</returns>
    public static async Task<TR> Apply<T, TR>(this Task<Func<T, Task<TR>>> f, Task<T> arg)
    {
        // f is awaited before arg. Both tasks were already handed in, so awaiting them in turn
        // does not by itself keep them from running at the same time. If f faults, the outcome of
        // arg is never observed.
        var func = await f.ConfigureAwait(false);
        var argResult = await arg.ConfigureAwait(false);
        // The function's own task is awaited as well, so the result completes only when that inner
        // work has finished.
        return await func(argResult);
    }

    /// <summary>
    /// Asynchronous application (monadic apply circa) of a task-wrapped function to a task-wrapped argument.
    /// The function returns an asynchronous unit task (<see cref="Task"/>), so awaiting the combined operation
    /// completes when both the function task and the delegated unit task have completed.
    /// Waits for the function. Then waits for the argument. Then invokes the function result to produce the final task.
    /// </summary>
    /// <typeparam name="T">Argument type.</typeparam>
    /// <param name="f">Task containing an async function from <typeparamref name="T"/> to <see cref="Task"/>.</param>
    /// <param name="arg">Task containing the argument value.</param>
    /// <returns>A <see cref="Task"/> representing completion of the operation.</returns>
    public static async Task Apply<T>(this Task<Func<T, Task>> f, Task<T> arg)
    {
        var func = await f.ConfigureAwait(false);
        var argResult = await arg.ConfigureAwait(false);
        // In this variant the awaited func task is the last step, so its exception surfaces from
        // Apply.
        await func(argResult);
    }

    /// <summary>
    /// Synchronous application (monadic apply circa) of a task-wrapped function to a task-wrapped argument.
    /// Waits for the function. Then waits for the argument. Then invokes the function and returns the resulting task.
    /// </summary>
    /// <typeparam name="T">Argument type.</typeparam>
    /// <typeparam name="TR">Result type.</typeparam>
    /// <param name="f">Task containing a synchronous function from <typeparamref name="T"/> to <typeparamref name="TR"/>.</param>
    /// <param name="arg">Task containing the argument value.</param>
    /// <returns>A task that completes with the function result.</returns>
    public static async Task<TR> Apply<T, TR>(this Task<Func<T, TR>> f, Task<T> arg)
    {
        var func = await f.ConfigureAwait(false);
        var argResult = await arg.ConfigureAwait(false);
        // func is synchronous and runs on whatever thread resumed after the awaits, as
        // ConfigureAwait(false) allows.
        return func(argResult);
    }

    /// <summary>
    /// Synchronous application (monadic apply circa) of a task-wrapped function to a plain argument.
    /// Waits for the function. Then invokes the function with the argument and returns the resulting task.
    /// </summary>
    /// <typeparam name="T">Argument type.</typeparam>
    /// <typeparam name="TR">Result type.</typeparam>
    /// <param name="f">Task containing a synchronous function from <typeparamref name="T"/> to <typeparamref name="TR"/>.</param>
    /// <param name="arg">The argument value.</param>
    /// <returns>A task that completes with the function result.</returns>
    public static async Task<TR> Apply<T, TR>(this Task<Func<T, TR>> f, T arg)
    {
        // Only the function is awaited, since arg is a plain value; a task yielding x => x * 2
        // applied to 4 gives 8.
        var func = await f.ConfigureAwait(false);
        return func(arg);
    }

    /// <summary>
    /// Asynchronously coordinates with the task completion of the first argument, which must return an object that 
    /// implements AsyncDisposable interface, to perform the specified operation <paramref name="func"/> on
    /// the completed result. It's guaranteed that the object will be disposed after <paramref name="func"/> finishes executing.
    /// </summary>
    /// <param name="task">the asynchronous task</param>
    /// <param name="func">the operation to perform after completion</param>
    /// <typeparam name="T">the task return parameter</typeparam>
    /// <typeparam name="TR">the operation return parameter</typeparam>
    /// <returns>the operation result</returns>
    public static async Task<TR> UsingAsync<T, TR>(this Task<T> task, Func<T, Task<TR>> func)
        where T : IAsyncDisposable
    {
        // An awaited null is allowed here; the check in the finally block skips disposal for it.
        T? disposable = await task.ConfigureAwait(false);
        try
        {
            // func's task is awaited inside the try, so the finally runs only after func's work is
            // done, whether it completed or threw.
            return await func(disposable);
        }
        finally
        {
            // DisposeAsync runs even when func throws, and an exception from DisposeAsync replaces
            // any exception thrown by func.
            if (disposable != null) 
                await disposable.DisposeAsync();
        }
    }
    
    /// <summary>
    /// Asynchronously coordinates with the task completion of the first argument, which must return an object that 
    /// implements Disposable interface, to perform the specified operation <paramref name="func"/> on
    /// the completed result. It's guaranteed that the object will be disposed after <paramref name="func"/> finishes executing.
    /// </summary>
    /// <param name="task">the asynchronous task</param>
    /// <param name="func">the operation to perform after completion</param>
    /// <typeparam name="T">the task return parameter</typeparam>
    /// <typeparam name="TR">the operation return parameter</typeparam>
    /// <returns>the operation result</returns>
    public static async Task<TR> Using<T, TR>(this Task<T> task, Func<T, Task<TR>> func) where T : IDisposable
    {
        // using var disposes the object when the method ends, which in an async method is after
        // func's awaited work. using skips a null object, and if task faults there is nothing to
        // dispose.
        using var disposable = await task.ConfigureAwait(false);
        // Awaiting here keeps the object undisposed until func's task completes.
        return await func(disposable);
    }

    /// <summary>
    /// Asynchronously coordinates with the task completion of the first argument, which must return an object that 
    /// implements AsyncDisposable interface, to perform the specified operation <paramref name="func"/> on
    /// the completed result. It's guaranteed that the object will be disposed after <paramref name="func"/> finishes executing.
    /// </summary>
    /// <param name="task">the asynchronous task</param>
    /// <param name="func">the operation to perform after completion</param>
    /// <typeparam name="T">the task return parameter</typeparam>
    /// <returns>a task</returns>
    public static async Task UsingAsync<T>(this Task<T> task, Func<T, Task> func) where T : IAsyncDisposable
    {
        T? disposable = await task.ConfigureAwait(false);
        // This has the same shape as the value-returning UsingAsync, minus the result.
        try
        {
            await func(disposable);
        }
        finally
        {
            // Disposal follows func even when func throws.
            if (disposable != null)
                await disposable.DisposeAsync();
        }
    }

    /// <summary>
    /// Asynchronously coordinates with the task completion of the first argument, which must return an object that 
    /// implements Disposable interface, to perform the specified operation <paramref name="func"/> on
    /// the completed result. It's guaranteed that the object will be disposed after <paramref name="func"/> finishes executing.
    /// </summary>
    /// <param name="task">the asynchronous task</param>
    /// <param name="func">the operation to perform after completion</param>
    /// <typeparam name="T">the task return parameter</typeparam>
    /// <returns>a task that represents the method's operation</returns>
    public static async Task Using<T>(this Task<T> task, Func<T, Task> func)
        where T : IDisposable
    {
        // The object is disposed after func's task completes, including when that task faults.
        using var disposable = await task.ConfigureAwait(false);
        await func(disposable);
    }

    /// <summary>
    /// Awaits the source task and then executes the continuation. Allows for chaining operations.
    /// </summary>
    /// <param name="task">The source task.</param>
    /// <param name="cont">The continuation function invoked after the source task completes.</param>
    /// <typeparam name="T">The result type of the source task.</typeparam>
    /// <typeparam name="TR">The result type of the continuation task.</typeparam>
    /// <returns>
    /// A <see cref="Task{TResult}"/> that completes with the result of the continuation function
    /// applied to the result of the source task.
    /// </returns>
    public static async Task<TR> Then<T, TR>(this Task<T> task, Func<T, Task<TR>> cont)
    {
        var continuation = cont;

        // cont needs the source result, so the steps run strictly in sequence;
        // GetIdAsync().Then(LoadAsync) starts the load only after the id arrives.
        var result = await task.ConfigureAwait(false);
        // With ConfigureAwait(false) on both awaits, the work after cont's task may resume on a
        // thread-pool thread.
        return await continuation(result).ConfigureAwait(false);
    }

    /// <summary>
    /// Awaits the source task and then executes the continuation. Allows for chaining operations.
    /// </summary>
    /// <param name="task">The source task.</param>
    /// <param name="cont">The continuation function invoked after the source task completes.</param>
    /// <returns>
    /// A <see cref="Task"/> that completes after the source task and the continuation complete.
    /// </returns>
    public static async Task Then(this Task task, Func<Task> cont)
    {
        await task.ConfigureAwait(false);
        // cont is invoked only after task succeeds; if task faults, cont is never called.
        await cont().ConfigureAwait(false);
    }

    /// <summary>
    /// Awaits the source task and then invokes the provided action (no parameter and no return type).
    /// </summary>
    /// <param name="task">The source task.</param>
    /// <param name="cont">The action to execute after the source task completes.</param>
    /// <returns>A <see cref="Task"/> that completes after both the source task and action finish.</returns>
    public static async Task Then(this Task task, Action cont)
    {
        await task.ConfigureAwait(false);
        // The action runs synchronously right after the source completes, and its exception faults
        // the returned task.
        cont();
    }

    /// <summary>
    /// Awaits the source task, invokes the provided action with the task result, and then completes with it.
    /// </summary>
    /// <typeparam name="T">The result type of the source task.</typeparam>
    /// <param name="task">The source task.</param>
    /// <param name="cont">The action to execute with the source result.</param>
    /// <returns>A <see cref="Task{TResult}"/> that completes with the original result.</returns>
    public static async Task<T> Then<T>(this Task<T> task, Action<T> cont)
    {
        var result = await task.ConfigureAwait(false);
        // The value passes through unchanged after the side effect, which is the same behaviour as
        // Peek with an Action<T>.
        cont(result);
        return result;
    }

    /// <summary>
    /// Awaits the source task and then executes the async continuation that accepts the result of the source task.
    /// </summary>
    /// <typeparam name="T">The result type of the source task.</typeparam>
    /// <param name="task">The source task.</param>
    /// <param name="cont">The async continuation invoked with the source task result.</param>
    /// <returns>A <see cref="Task"/> that completes after both the source task and continuation complete.</returns>
    public static async Task Then<T>(this Task<T> task, Func<T, Task> cont)
    {
        var continuation = cont;

        var result = await task.ConfigureAwait(false);
        // This completes only once the async continuation does, and the source value is not
        // returned.
        await continuation(result).ConfigureAwait(false);
    }

    /// <summary>
    /// Awaits the source task and then executes the transforming function that accepts the result of the source task
    /// to produce a new result.
    /// </summary>
    /// <typeparam name="T">The result type of the source task.</typeparam>
    /// <typeparam name="TR">The type of the transformed result.</typeparam>
    /// <param name="task">The source task.</param>
    /// <param name="cont">The transforming function invoked after the source task completes.</param>
    /// <returns>A <see cref="Task{TResult}"/> that completes with the transformed result.</returns>
    public static async Task<TR> Then<T, TR>(this Task<T> task, Func<T, TR> cont)
    {
        var continuation = cont;

        var result = await task.ConfigureAwait(false);
        // This is a plain transform: a task of 3 with x => x + 1 gives 4.
        return continuation(result);
    }

    /// <summary>
    /// Awaits the source task and then invokes the continuation to produce a new task.
    /// </summary>
    /// <typeparam name="T">The result type produced by the continuation.</typeparam>
    /// <param name="task">The source task.</param>
    /// <param name="cont">The async function invoked after the source task completes.</param>
    /// <returns>A <see cref="Task{T}"/> that completes with the continuation result.</returns>
    public static async Task<T> Then<T>(this Task task, Func<Task<T>> cont)
    {
        await task.ConfigureAwait(false);
        // The source task carries no value, so cont takes no arguments and supplies the result
        // itself.
        return await cont().ConfigureAwait(false);
    }

    /// <summary>
    /// Awaits the source task and then invokes <paramref name="cont"/> to obtain the final value.
    /// </summary>
    /// <typeparam name="T">The result type produced by the continuation.</typeparam>
    /// <param name="task">The source task.</param>
    /// <param name="cont">The function invoked after the source task completes.</param>
    /// <returns>A <see cref="Task{T}"/> that completes with the continuation result.</returns>
    public static async Task<T> Then<T>(this Task task, Func<T> cont)
    {
        await task.ConfigureAwait(false);
        // cont runs only after the source task succeeds, and its return value becomes the task's
        // result.
        return cont();
    }

    /// <summary>
    /// Awaits the source task, invokes the provided <paramref name="action"/> with its result,
    /// and then returns the original result. Useful for side-effects (e.g., logging, debugging)
    /// without altering the value.
    /// </summary>
    /// <typeparam name="T">The type of the value produced by the source task.</typeparam>
    /// <param name="task">The asynchronous source producing a value.</param>
    /// <param name="action">A synchronous action to invoke with the awaited value.</param>
    /// <returns>A task that completes with the same value as <paramref name="task"/>.</returns>
    public static async Task<T> Peek<T>(this Task<T> task, Action<T> action)
    {
        var result = await task.ConfigureAwait(false);
        // An exception thrown by action faults the returned task instead of letting the value
        // through.
        action(result);
        return result;
    }
    
    /// <summary>
    /// Awaits the source task, invokes the provided <paramref name="action"/> with its result,
    /// and then returns the original result. Useful for side-effects (e.g., logging, debugging)
    /// without altering the value.
    /// </summary>
    /// <typeparam name="T">The type of the value produced by the source task.</typeparam>
    /// <param name="task">The asynchronous source producing a value.</param>
    /// <param name="action">An asynchronous action to invoke with the awaited value.</param>
    /// <returns>A task that completes with the same value as <paramref name="task"/>.</returns>
    public static async Task<T> Peek<T>(this Task<T> task, Func<T, Task> action)
    {
        var result = await task.ConfigureAwait(false);
        // action's task is awaited before returning, so the value is handed on only after the side
        // effect finishes.
        await action(result);
        return result;
    }
    
    /// <summary>
    /// Wraps the provided value in a completed <see cref="Task{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="value">The value to return.</param>
    /// <returns>A completed <see cref="Task{T}"/> containing <paramref name="value"/>.</returns>
    public static Task<T> Return<T>(this T value)
    {
        // Task.FromResult gives an already-completed task, so awaiting it continues synchronously.
        return System.Threading.Tasks.Task.FromResult(value);
    }

    /// <summary>
    /// Wraps <paramref name="value"/> in a completed <see cref="Task{TResult}"/>.
    /// Alias for <see cref="Return"/>.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="value">The value to wrap.</param>
    /// <returns>A completed task containing the value.</returns>
    public static Task<T> AsTask<T>(this T value)
    {
        // This behaves like Return: the value is wrapped in an already-completed task.
        return System.Threading.Tasks.Task.FromResult(value);
    }

    /// <summary>
    /// Explicitly discards the result of the provided task without affecting control flow.
    /// Exceptions are preserved, and await semantics occur.
    /// </summary>
    /// <typeparam name="T">The type of the discarded result.</typeparam>
    /// <param name="task">The asynchronous operation to await and ignore.</param>
    /// <returns>A completed <see cref="Task"/> once the source task completes.</returns>
    public static async Task Ignore<T>(this Task<T> task) => await task;
}
