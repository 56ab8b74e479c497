/*
 * Ends chains whose Option holds pending work, and matches a pending Result into plain values
 * (008 LoadApplicationInfoService uses all three): Tap waits for the Some task and hands its value
 * on; Match with an asynchronous Some branch and a plain None value gives one task; Match of a
 * Task<Result<T>> maps success and failure to the same plain type.
 */
namespace FunctionalProgramming;

public static class OptionTaskMatchExtensions
{
    /// <summary>
    /// For Some the task is awaited and func receives its value; the returned Option holds that
    /// value. For None nothing runs.
    /// </summary>
    public static async Task<Option<T>> Tap<T>(this Option<Task<T>> option, Func<T, Task> func)
    {
        if (!option.IsSome) return Prelude.None;
        var value = await option.Unwrap().ConfigureAwait(false);
        await func(value).ConfigureAwait(false);
        return value;
    }

    /// <summary>
    /// Some runs the asynchronous branch; None gives a completed task with the value of none.
    /// </summary>
    public static Task<TR> Match<T, TR>(this Option<T> option, Func<T, Task<TR>> some, Func<TR> none) =>
        option.Match(some, () => Task.FromResult(none()));

    /// <summary>
    /// Awaits the result and returns ok's value for success or failure's value for a failed one.
    /// The token mirrors ResultExtensions.Match so that, for branches that return tasks, that
    /// more specific overload keeps being chosen; a cancelled token gives failure's value.
    /// </summary>
    public static async Task<TR> Match<T, TR>(this Task<Result<T>> resultTask, Func<T, TR> ok, Func<Exception, TR> failure,
        CancellationToken token = default) =>
        token.IsCancellationRequested
            ? failure(new OperationCanceledException(token))
            : (await resultTask.ConfigureAwait(false)).Match(ok, failure);
}
