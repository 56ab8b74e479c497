/*
 * Lets a single value be used where a sequence is expected, `value.ToEnumerable()`, giving a
 * sequence that holds just that value (012 MessageAdapter turns one component id into [id]).
 */
namespace FunctionalProgramming;

public static class ToEnumerableExtensions
{
    /// <summary>
    /// A one-element sequence holding value.
    /// </summary>
    public static IEnumerable<T> ToEnumerable<T>(this T value)
    {
        yield return value;
    }
}
