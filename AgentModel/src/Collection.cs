/*
 * Read-only wrapper around a fixed set of elements that supports only enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AgentModel
{
    internal sealed class Collection<TElement> : IEnumerable<TElement>
    {
        private readonly IReadOnlyCollection<TElement> _elements;

        /// <summary>
        /// Copies the sequence with ToArray, so later changes to the source are not seen; a null
        /// source makes ToArray throw ArgumentNullException.
        /// </summary>
        public Collection(IEnumerable<TElement> elements)
            => _elements = elements.ToArray();

        /// <summary>
        /// Stores the given array itself without copying, so later writes to that array show
        /// through. The implicit conversion below uses this constructor.
        /// </summary>
        public Collection(params TElement[] elements)
            => _elements = elements;

        public static implicit operator Collection<TElement>(TElement[] elements)
            => new Collection<TElement>(elements);

        public IEnumerator<TElement> GetEnumerator()
            => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
            => _elements.GetEnumerator();
    }
}
