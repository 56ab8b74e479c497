/*
 * Nid is a value type wrapping a namespace identifier string, and its equality and hash code both
 * ignore letter case using the invariant culture. For example, new Nid("ISBN") == new Nid("isbn")
 * is true. Urn relies on these members when it compares and hashes its own identifier. A default
 * instance holds a null Value, which IsEmpty treats as empty and GetHashCode maps to 0.
 */
using System;

namespace UniformResourceName {
    /// <summary>
    /// Defines an instance of a namespace identifier (Nid) within a Uniform Resource Name (URN).
    /// </summary>
    public readonly struct Nid : IEquatable<Nid> {
        /// <summary>
        /// Gets the underlying namespace identifier value (case-insensitive).
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Gets an indication of whether the instance is empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(Value);

        /// <summary>
        /// Initializes a new instance of the <see cref="Nid"/> struct with its <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The namespace identifier value.</param>
        public Nid(string value) {
            // Null is rejected here, so a null Value can only come from default(Nid). An empty
            // string is accepted and gives an instance whose IsEmpty is true.
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <inheritdoc />
        public bool Equals(Nid other) => string.Equals(Value, other.Value, StringComparison.InvariantCultureIgnoreCase);

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Nid other && Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => !string.IsNullOrEmpty(Value) ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(Value) : 0;

        /// <summary>
        /// Compares two objects of this type for equality.
        /// </summary>
        /// <param name="a">The first namespace identifier.</param>
        /// <param name="b">The second namespace identifier.</param>
        /// <returns></returns>
        public static bool operator ==(Nid a, Nid b) => a.Equals(b);

        /// <summary>
        /// Compares two objects of this type for inequality.
        /// </summary>
        /// <param name="a">The first namespace identifier.</param>
        /// <param name="b">The second namespace identifier.</param>
        /// <returns></returns>
        public static bool operator !=(Nid a, Nid b) => !(a == b);

        /// <inheritdoc />
        public override string ToString() => $"{nameof(Nid)} [{nameof(Value)}={Value}]";
    }
}
