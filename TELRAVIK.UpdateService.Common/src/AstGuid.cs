/*
 * Wraps GUID text without parsing it. ToString returns the exact text, while hashing, ordering and
 * string equality use a form that is trimmed of whitespace and braces and upper-cased.
 */
using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// A GUID kept as the text it was read from (which may carry more, e.g. "{guid}1.0-2.0").
    /// Comparison ignores case and surrounding braces.
    /// </summary>
    [Serializable]
    public class AstGuid : AstComparable<AstGuid>
    {
        public static readonly AstGuid Empty = new AstGuid(Guid.Empty.ToString("B"));

        public AstGuid(string value)
        {
            // A null value becomes empty text, so Normalized never meets null.
            OriginalValue = value ?? string.Empty;
        }

        /// <summary>
        /// The text the GUID was created from.
        /// </summary>
        public string OriginalValue { get; private set; }

        /// <summary>
        /// Example: " {ab-cd} " and "AB-CD" both become "AB-CD", so they hash and order alike.
        /// </summary>
        private string Normalized => OriginalValue.Trim().Trim('{', '}').ToUpperInvariant();

        public static AstGuid NewGuid()
        {
            return new AstGuid(Guid.NewGuid().ToString("B"));
        }

        public static bool IsNullOrEmpty(AstGuid guid)
        {
            return guid == null || guid.Normalized.Length == 0 || guid.Equals(Empty);
        }

        public static bool operator ==(AstGuid guid, string text)
        {
            // The object cast keeps the null test a reference check rather than a call to this
            // operator. A null guid equals only null text, and non-null text is wrapped in a new
            // AstGuid to compare.
            return (object)guid == null ? text == null : text != null && guid.Equals(new AstGuid(text));
        }

        public static bool operator !=(AstGuid guid, string text)
        {
            return !(guid == text);
        }

        public override int GetHashCode()
        {
            return Normalized.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override string ToString()
        {
            return OriginalValue;
        }

        protected override int CompareToValidInstance(AstGuid other)
        {
            return string.CompareOrdinal(Normalized, other.Normalized);
        }
    }
}
