/*
 * Urn pairs a Nid with a namespace-specific string. TryParse turns "urn:" text into these two
 * parts, and ToString joins them back into that form. Equality and hashing ignore letter case on
 * both parts, with the identifier delegating to Nid. Blank input parses to the default Urn, and
 * ToString prints a Urn with both parts blank as an empty string, so such a value survives a round
 * trip.
 */
using System;

namespace UniformResourceName {
    /// <summary>
    /// Defines a Uniform Resource Name (URN).
    /// </summary>
    public readonly struct Urn : IEquatable<Urn> {
        /// <summary>
        /// Gets the current instance's namespace identifier.
        /// </summary>
        public Nid NamespaceIdentifier { get; }

        /// <summary>
        /// Gets the current instance's namespace-specific string, which is independent under the URN namespace.
        /// </summary>
        public string NamespaceSpecificString { get; }

        /// <summary>
        /// Gets a value determining whether the current instance is default or has no namespace-specific string.
        /// </summary>
        public bool IsEmpty => this == default(Urn) || string.IsNullOrWhiteSpace(NamespaceSpecificString);

        /// <summary>
        /// Initializes a new instance of the <see cref="Urn"/> struct.
        /// </summary>
        /// <param name="nid">The namespace identifier.</param>
        /// <param name="nss">The namespace-specific string.</param>
        public Urn(Nid nid, string nss) {
            // A blank string is allowed only while the identifier is empty. That means
            // FromNss(null) or new Urn(default, " ") still builds an empty Urn, but new Urn(new
            // Nid("isbn"), "") throws.
            if (string.IsNullOrWhiteSpace(nss) && !nid.IsEmpty) {
                throw new ArgumentException("NSS cannot be null or whitespace", nameof(nss));
            }

            NamespaceIdentifier = nid;
            NamespaceSpecificString = nss;
        }

        /// <summary>
        /// Creates a URN with no namespace identifier value and the specified <paramref name="nss"/>.
        /// </summary>
        /// <param name="nss">The namespace-specific string.</param>
        /// <returns></returns>
        public static Urn FromNss(string nss) => new Urn(default(Nid), nss);

        /// <summary>
        /// Tries to parse a URN.
        /// </summary>
        /// <param name="input">The potential URN.</param>
        /// <param name="urn">The resulting URN instance (default).</param>
        /// <returns>True if the operation was successful, otherwise false.</returns>
        public static bool TryParse(string input, out Urn urn) {
            // Every return that leaves urn unassigned, whether true or false, hands back the
            // default value.
            urn = default(Urn);

            // Null, empty and whitespace-only input all count as success here.
            if (string.IsNullOrWhiteSpace(input)) {
                return true;  // This is a valid URN
            }

            // The prefix match is ordinal and ignores case, so "URN:isbn:1" is also accepted.
            if (!input.StartsWith("urn:", StringComparison.OrdinalIgnoreCase)) {
                return false;  // This isn't a valid URN
            }

            // A count of 2 splits at the first colon only, so later colons stay in the string. For
            // example, "urn:isbn:0-1:2" gives ["isbn", "0-1:2"].
            var frags = input[4..].Split(':', 2);

            // With one fragment there is no identifier, so "urn:foobar" gives a default Nid.
            // "urn::x" gives Nid("") with "x" as the string, and it prints back as "urn:x".
            Nid nid = frags.Length > 1 ? new Nid(frags[0]) : default(Nid);
            string nss = frags.Length > 1 ? frags[1] : frags[0];  // "urn:foobar" is accepted as a URN without a namespace identifier

            // This rejects input such as "urn:" or "urn:isbn:", whose remaining string is empty.
            if (string.IsNullOrWhiteSpace(nss)) {
                return false;  // This isn't a valid URN
            }

            // The constructor cannot throw here, because nss was checked as non-blank above.
            urn = new Urn(nid, nss);
            return true;
        }

        /// <inheritdoc />
        public override string ToString() {
            // The output is empty only when both parts are blank. An empty identifier is left out
            // together with its colon, so FromNss("x") prints "urn:x" while new Urn(new
            // Nid("isbn"), "1") prints "urn:isbn:1".
            if (!NamespaceIdentifier.IsEmpty || !string.IsNullOrWhiteSpace(NamespaceSpecificString)) {
                return $"urn:{(NamespaceIdentifier.IsEmpty ? string.Empty : NamespaceIdentifier.Value + ":")}{NamespaceSpecificString}";
            }

            return string.Empty;
        }

        /// <inheritdoc />
        public bool Equals(Urn other)
            => NamespaceIdentifier == other.NamespaceIdentifier &&
               string.Equals(NamespaceSpecificString, other.NamespaceSpecificString, StringComparison.InvariantCultureIgnoreCase);
        /// <inheritdoc />
        public override bool Equals(object obj) => obj is Urn other && Equals(other);

        /// <inheritdoc />
        public override int GetHashCode() => HashCode.Combine(NamespaceIdentifier, NamespaceSpecificString == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(NamespaceSpecificString));

        /// <summary>
        /// Compares two objects of this type for equality.
        /// </summary>
        /// <param name="a">The first urn.</param>
        /// <param name="b">The second urn.</param>
        /// <returns></returns>
        public static bool operator ==(Urn a, Urn b) => a.Equals(b);

        /// <summary>
        /// Compares two objects of this type for inequality.
        /// </summary>
        /// <param name="a">The first urn.</param>
        /// <param name="b">The second urn.</param>
        /// <returns></returns>
        public static bool operator !=(Urn a, Urn b) => !(a == b);
    }
}
