/*
 * Lets a value be wrapped at the end of an expression, `value.Some()`, instead of Some(value).
 * Kept apart from Prelude because Prelude's methods must stay plain static methods.
 */
namespace FunctionalProgramming;

public static class SomeExtensions
{
    /// <summary>
    /// Some(value); a null value gives None.
    /// </summary>
    public static Option<T> Some<T>(this T value) => value;
}
