/*
 * Runs a function with a disposable object and disposes the object afterwards, as an expression.
 * UsingExtensions holds the plain static form for `using static` (Using(resource, f));
 * DisposableExtensions holds the same operations as extension methods (resource.Using(f)). They
 * need two classes because the two forms have the same signature. When the function returns a
 * task, the object is disposed only after that task has completed.
 */
namespace FunctionalProgramming;

public static class UsingExtensions
{
    public static TR Using<T, TR>(T disposable, Func<T, TR> func) where T : IDisposable
    {
        using (disposable)
            return func(disposable);
    }

    public static async Task<TR> Using<T, TR>(T disposable, Func<T, Task<TR>> func) where T : IDisposable
    {
        using (disposable)
            return await func(disposable).ConfigureAwait(false);
    }
}

public static class DisposableExtensions
{
    public static TR Using<T, TR>(this T disposable, Func<T, TR> func) where T : IDisposable =>
        UsingExtensions.Using(disposable, func);

    public static Task<TR> Using<T, TR>(this T disposable, Func<T, Task<TR>> func) where T : IDisposable =>
        UsingExtensions.Using(disposable, func);
}
