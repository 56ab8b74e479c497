/*
 * The outcome of a service call: IsSuccess, and on failure the reason (ErrorMessage). The generic
 * form also carries the call's payload (Data), which is set only on success.
 */
namespace LibraryManager.Application.Models;

public class OperationResult
{
    public bool IsSuccess { get; init; }

    public string? ErrorMessage { get; init; }

    public static OperationResult Success() => new() { IsSuccess = true };

    public static OperationResult Failure(string errorMessage) => new() { ErrorMessage = errorMessage };
}

public class OperationResult<T> : OperationResult
{
    public T Data { get; init; }

    public static OperationResult<T> Success(T data) => new() { IsSuccess = true, Data = data };

    public new static OperationResult<T> Failure(string errorMessage) => new() { ErrorMessage = errorMessage };
}
