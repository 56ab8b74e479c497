/*
 * Entry points of the functional types, meant for `using static FunctionalProgramming.Prelude`:
 * Some/None build Options, Ok/Failure build Results, TryCatch runs code and turns a thrown
 * exception into a failed Result, Fun fixes a lambda's delegate type and Lift applies a function to
 * the results of two tasks. All are plain static methods, because `using static` does not import
 * extension methods as simple names. The asynchronous TryCatch forms are separate overloads on
 * purpose: an optional token on the one-argument forms would make `TryCatch(async () => ...)` bind
 * to TryCatch<T>(Func<T>) with T = Task, so the work would run unobserved.
 */
namespace FunctionalProgramming;

public static class Prelude
{
    /// <summary>
    /// Marker of an empty Option; converts to None of any <see cref="Option{T}"/>.
    /// </summary>
    public static NoneType None => default;

    /// <summary>
    /// Some(value); a null value gives None, the same as the implicit conversion.
    /// </summary>
    public static Option<T> Some<T>(T value) => value;

    /// <summary>
    /// Some(Unit): a present Option without a value, used to start a chain of conditions.
    /// </summary>
    public static Option<Unit> Some() => new(Unit.Default);

    public static Result<T> Ok<T>(T value) => new(value);

    public static Result<Unit> Ok() => new(Unit.Default);

    /// <summary>
    /// A failure that converts to a failed Result of any type; saves the current stack trace in
    /// the exception (see <see cref="FunctionalProgramming.Failure"/>).
    /// </summary>
    public static Failure Failure(Exception exception) => new(exception);

    public static Result<T> Failure<T>(Exception exception) => new Failure(exception);

    /// <summary>
    /// Runs <paramref name="func"/>; its value gives Ok, an exception it throws gives a failed Result.
    /// </summary>
    public static Result<T> TryCatch<T>(Func<T> func)
    {
        try
        {
            return new Result<T>(func());
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    public static Task<Result<T>> TryCatch<T>(Func<Task<T>> func) => TryCatch(func, CancellationToken.None);

    /// <summary>
    /// Awaits the task made by <paramref name="func"/>; a thrown or faulted exception gives a failed
    /// Result. The token is checked once before the call: if it is cancelled, func is not called and
    /// the result fails with OperationCanceledException.
    /// </summary>
    public static async Task<Result<T>> TryCatch<T>(Func<Task<T>> func, CancellationToken token)
    {
        try
        {
            token.ThrowIfCancellationRequested();
            return new Result<T>(await func().ConfigureAwait(false));
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    /// <summary>
    /// Form for work that already returns a Result (002 OpenOnlineSessionService): the inner Result
    /// is returned as is instead of being wrapped a second time; exceptions and the token are
    /// handled as in <see cref="TryCatch{T}(Func{Task{T}}, CancellationToken)"/>.
    /// </summary>
    public static async Task<Result<T>> TryCatch<T>(Func<Task<Result<T>>> func, CancellationToken token)
    {
        try
        {
            token.ThrowIfCancellationRequested();
            return await func().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    public static Task<Result<Unit>> TryCatch(Func<Task> func) => TryCatch(func, CancellationToken.None);

    public static async Task<Result<Unit>> TryCatch(Func<Task> func, CancellationToken token)
    {
        try
        {
            token.ThrowIfCancellationRequested();
            await func().ConfigureAwait(false);
            return Unit.Default;
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    /// <summary>
    /// Returns the lambda unchanged; lets `var f = Fun(() => ...)` get a delegate type.
    /// </summary>
    public static Func<TR> Fun<TR>(Func<TR> func) => func;

    public static Func<T, TR> Fun<T, TR>(Func<T, TR> func) => func;

    /// <summary>
    /// Waits for both tasks and calls <paramref name="func"/> with their results.
    /// </summary>
    public static async Task Lift<T1, T2>(Func<T1, T2, Task> func, Task<T1> first, Task<T2> second)
    {
        var arg1 = await first.ConfigureAwait(false);
        var arg2 = await second.ConfigureAwait(false);
        await func(arg1, arg2).ConfigureAwait(false);
    }

    public static async Task<TR> Lift<T1, T2, TR>(Func<T1, T2, Task<TR>> func, Task<T1> first, Task<T2> second)
    {
        var arg1 = await first.ConfigureAwait(false);
        var arg2 = await second.ConfigureAwait(false);
        return await func(arg1, arg2).ConfigureAwait(false);
    }
}
