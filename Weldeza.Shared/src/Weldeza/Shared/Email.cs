using System;
using System.Text.RegularExpressions;

namespace Weldeza.Shared
{
    /// <summary>
    /// An email address as text. From does not validate; IsValid tells whether the text looks like
    /// an address (something@domain.tld, no spaces).
    /// </summary>
    public readonly struct Email : IEquatable<Email>
    {
        private static readonly Regex pattern = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        private readonly string address;

        private Email(string address)
        {
            this.address = address;
        }

        /// <summary>
        /// Trims surrounding white space; null stays null.
        /// </summary>
        public static Email From(string address) => new(address?.Trim());

        /// <summary>
        /// False for null, which includes default(Email).
        /// </summary>
        public bool IsValid => address != null && pattern.IsMatch(address);

        public static implicit operator string(Email email) => email.address;

        public bool Equals(Email other) => string.Equals(address, other.address, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => obj is Email other && Equals(other);

        /// <summary>
        /// The hash also ignores case, so it agrees with Equals.
        /// </summary>
        public override int GetHashCode() => address == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(address);

        public static bool operator ==(Email left, Email right) => left.Equals(right);

        public static bool operator !=(Email left, Email right) => !left.Equals(right);

        public override string ToString() => address ?? string.Empty;
    }
}
