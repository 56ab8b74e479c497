/*
 * Ends an Option holding pending work that yields a Result: for Some the work's task is returned,
 * for None a completed task with a failed Result carrying the given exception (002
 * OpenOnlineSessionService uses it to turn "condition not met" into a failure).
 */
namespace FunctionalProgramming;

public static class OptionTaskResultExtensions
{
    public static Task<Result<T>> GetOrElse<T>(this Option<Task<Result<T>>> option, Exception error) =>
        option.Match(task => task, () => Task.FromResult(new Result<T>(error)));
}
