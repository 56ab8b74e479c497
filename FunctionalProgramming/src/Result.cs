/*
 * Holds the outcome of an operation: a value (Ok) or the exception that stopped it (failed). A
 * value, an exception or a Failure converts to a Result implicitly, so methods can simply return
 * any of them. Map, Bind, Tap, OnFailure and the Match forms run only the branch that fits the
 * outcome; a failure's exception is carried on unchanged. ResultExtensions adds the same pipeline
 * for Task<Result<T>>. Failure wraps an exception returned by Prelude.Failure and records, in the
 * exception's Data, the stack trace of the place where the failure was created.
 */
using System.Diagnostics;

namespace FunctionalProgramming;

/// <summary>
/// A failed outcome without a value type; converts to a failed <see cref="Result{T}"/> of any type.
/// </summary>
public readonly struct Failure
{
    internal const string StackTraceKey = "StackTraceAtFailure";

    public Exception Error { get; }

    /// <summary>
    /// Saves the current stack trace under "StackTraceAtFailure" in the exception's Data (read by
    /// <see cref="ExceptionExtensions.GetSavedStackTrace"/>). A trace saved by an earlier Failure
    /// of the same exception is kept, so it points at the first place of failure.
    /// </summary>
    public Failure(Exception error)
    {
        ArgumentNullException.ThrowIfNull(error);
        if (!error.Data.Contains(StackTraceKey))
            error.Data[StackTraceKey] = new StackTrace(1, true).ToString();
        Error = error;
    }
}

/// <summary>
/// Outcome of an operation: Ok with a value of <typeparamref name="T"/> or failed with an exception.
/// </summary>
public readonly struct Result<T>
{
    private readonly T _value;
    private readonly Exception? _error;

    public Result(T value)
    {
        _value = value;
        _error = null;
    }

    public Result(Exception error)
    {
        ArgumentNullException.ThrowIfNull(error);
        _value = default!;
        _error = error;
    }

    public bool IsOk => _error is null;

    public bool IsFailed => _error is not null;

    /// <summary>
    /// The value of an Ok result; reading it from a failed result throws InvalidOperationException
    /// with the failure as inner exception.
    /// </summary>
    public T Value => _error is null ? _value : throw new InvalidOperationException("Result is failed.", _error);

    /// <summary>
    /// The exception of a failed result; reading it from an Ok result throws InvalidOperationException.
    /// </summary>
    public Exception Error => _error ?? throw new InvalidOperationException("Result is not failed.");

    public static implicit operator Result<T>(T value) => new(value);

    public static implicit operator Result<T>(Exception error) => new(error);

    public static implicit operator Result<T>(Failure failure) => new(failure.Error);

    public TR Match<TR>(Func<T, TR> ok, Func<Exception, TR> failure) =>
        _error is null ? ok(_value) : failure(_error);

    /// <summary>
    /// Maps the value of an Ok result; an exception thrown by <paramref name="func"/> becomes a
    /// failed result, as in the Task form of Map.
    /// </summary>
    public Result<TR> Map<TR>(Func<T, TR> func)
    {
        if (_error is not null) return _error;
        try
        {
            return new Result<TR>(func(_value));
        }
        catch (Exception ex)
        {
            return ex;
        }
    }

    public Result<TR> Bind<TR>(Func<T, Result<TR>> func) =>
        _error is null ? func(_value) : _error;

    /// <summary>
    /// The token is checked once, before anything runs: a cancelled token gives a failed result
    /// with OperationCanceledException.
    /// </summary>
    public Task<Result<TR>> Bind<TR>(Func<T, Task<Result<TR>>> func, CancellationToken token = default)
    {
        if (token.IsCancellationRequested)
            return Task.FromResult<Result<TR>>(new OperationCanceledException());
        return _error is null ? BindAsync(_value, func) : Task.FromResult<Result<TR>>(_error);
    }

    private static async Task<Result<TR>> BindAsync<TR>(T value, Func<T, Task<Result<TR>>> func) =>
        await func(value).ConfigureAwait(false);

    public Result<T> Tap(Action<T> action)
    {
        if (_error is null) action(_value);
        return this;
    }

    /// <summary>
    /// Runs the asynchronous side effect for an Ok result; the task completes with the same result.
    /// </summary>
    public Task<Result<T>> Tap(Func<T, Task> func) =>
        _error is null ? TapAsync(this, func) : Task.FromResult(this);

    private static async Task<Result<T>> TapAsync(Result<T> result, Func<T, Task> func)
    {
        await func(result._value).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Runs <paramref name="failure"/> for a failed result; the task completes with the same result.
    /// </summary>
    public Task<Result<T>> OnFailure(Func<Exception, Task> failure) =>
        _error is null ? Task.FromResult(this) : OnFailureAsync(this, failure);

    private static async Task<Result<T>> OnFailureAsync(Result<T> result, Func<Exception, Task> failure)
    {
        await failure(result._error!).ConfigureAwait(false);
        return result;
    }

    public void MatchError(Action<Exception> failure)
    {
        if (_error is not null) failure(_error);
    }

    public override string ToString() => _error is null ? $"Ok({_value})" : $"Failure({_error.GetType().Name}: {_error.Message})";
}
