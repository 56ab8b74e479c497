/*
 * Value-object base whose equality and hash code come from the values a subclass lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AgentModel
{ 
    /// <summary>
    /// base class for value objects
    /// </summary>
    public abstract class ValueObject<T> where T : ValueObject<T>
    {
        protected abstract IEnumerable<object> GetEqualityAttributes();

        /// <summary>
        /// An object of another type becomes null through as, so it compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as T);

        private bool Equals(T other)
        {
            if (ReferenceEquals(other, null))
                return false;

            return GetEqualityAttributes().SequenceEqual(other.GetEqualityAttributes());
        }

        public override int GetHashCode() =>
            GetEqualityAttributes().Aggregate(17, (current, obj) => current * 31 + (obj == null ? 0 : obj.GetHashCode()));

        public static bool operator ==(ValueObject<T> a, ValueObject<T> b) => Equals(a, b);

        public static bool operator !=(ValueObject<T> a, ValueObject<T> b) => !(a == b);
    }
}
