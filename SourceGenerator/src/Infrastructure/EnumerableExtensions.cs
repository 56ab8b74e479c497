/*
 * Sequence helper of the tree checks: Repeated gives the items that occur more than once, e.g.
 * an instance name used twice in the project tree.
 */
namespace SourceGenerator.Infrastructure;

internal static class EnumerableExtensions
{
    /// <summary>
    /// Each item that occurs more than once, listed once, in the order of its first occurrence:
    /// [a, b, a, c, b, a] gives [a, b].
    /// </summary>
    internal static IEnumerable<T> Repeated<T>(this IEnumerable<T> source)
    {
        return source.GroupBy(x => x).Where(g => g.Count() > 1).Select(g => g.Key);
    }
}
