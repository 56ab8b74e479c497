/*
 * Wraps a sequence in a Collection. Both overloads reach the copying IEnumerable constructor, so
 * the result never shares storage with the source.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace AgentModel
{
    internal static class CollectionExtensions
    {
        public static Collection<TElement> ToCollection<TElement>(this IEnumerable<TElement> elements)
            => new Collection<TElement>(elements);

        public static Collection<TElement> ToCollection<TElement>(this ImmutableArray<TElement> elements)
            => new Collection<TElement>(elements);
    }
}
