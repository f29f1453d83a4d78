/*
 * Parses a firmware revision string once, when an instance is built, into a format tag and four
 * integer parts, and provides equality, hashing, ordering and a four-part query form over them.
 * Every constructor ends in the six-argument Initialize. Copies reach it through Assign. Strings
 * reach it through the string Initialize, which tries the dotted pattern, then the eight-digit
 * pattern, then falls back to unrecognized text. All equality operators and static Equals
 * overloads lead to the instance Equals(FirmwareRevision). All ordering operators and CompareTo
 * lead to the static Compare(FirmwareRevision, FirmwareRevision), with strings parsed into
 * revisions first. Setters are private and called only during construction, so an instance keeps
 * its state afterwards.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Firmware revision string, parsed as dotted standard form, as an eight-digit date-based form,
    /// or otherwise kept as unrecognized text.
    /// </summary>
    public class FirmwareRevision : ICloneable, IComparable, IComparable<FirmwareRevision>, IComparable<string>, IEquatable<FirmwareRevision>, IEquatable<string>
    {
        /// <summary>
        /// Matches forms such as 2.1, 2.1.3 and 2.1.3-45; any single non-digit may stand before the
        /// build number.
        /// </summary>
        private const string standardFormatPattern = @"^(?<Major>\d+)\.(?<Minor>\d+)(\.(?<Rev>\d+))?(\D(?<Build>\d+))?$";
        /// <summary>
        /// Exactly eight digits, split into two-digit parts; for example 21030405 gives 21, 3, 4,
        /// 5.
        /// </summary>
        private const string dateBasedFormatPattern = @"^(?<Major>\d{2})(?<Minor>\d{2})(?<Rev>\d{2})(?<Build>\d{2})$";

        /// <summary>
        /// The four parts are 0 for Empty, -1 for Unrecognized, and the parsed numbers for the
        /// standard and date-based formats.
        /// </summary>
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Rev { get; private set; }
        public int Build { get; private set; }
        public string Value { get; private set; }

        /// <summary>
        /// Format decides which rules Equals, Compare, GetHashCode and ToQueryString apply.
        /// </summary>
        public FirmwareRevision.FormatType Format { get; private set; }

        public FirmwareRevision()
        {
            this.Initialize(String.Empty); // Force initialization for empty revisions
        }

        public FirmwareRevision(string value)
        {
            // A null value is accepted and gives Format Empty with Value set to the empty string,
            // so ToString does not return null.
            this.Initialize(value);
        }

        public FirmwareRevision(FirmwareRevision other)
        {
            // Copies the stored state directly instead of parsing Value again; other must not be
            // null, because its properties are read at once.
            this.Assign(other);
        }

        public static implicit operator FirmwareRevision(string value)
        {
            // Lets a string stand where a revision is expected, and each conversion parses the
            // text anew.
            return new FirmwareRevision(value);
        }

        public override string ToString()
        {
            return this.Value;
        }

        public string ToQueryString()
        {
            // Both parsed formats are written as four dotted parts, so 2.1 becomes 2.1.0.0.
            if (this.Format == FormatType.StandardVersion || this.Format == FormatType.DateBased)
            {
                // The int parts carry no leading zeros, so date-based 21030405 gives 21.3.4.5.
                return StringUtils.FormatInvariant("{0}.{1}.{2}.{3}", this.Major, this.Minor, this.Rev, this.Build);
            }
            
            // Just return the unchanged value
            return this.Value;
        }

        public object Clone()
        {
            // Returns a separate instance with the same state, built through the copy constructor.
            return new FirmwareRevision(this);
        }

        public override int GetHashCode()
        {
            // Parsed revisions hash their parts, as Equals compares them, so 2.1 and 2.1.0 hash
            // alike; unrecognized ones hash their text.
            if (this.Format == FormatType.Unrecognized)
            {
                return this.Value.GetHashCode();
            }
            // Empty revisions also reach this line and hash to 0, since all parts are 0. Formats
            // with the same parts hash alike: 2.1 and date-based 02010000 both give parts 2, 1, 0,
            // 0.
            return ((this.Major * 397 ^ this.Minor) * 397 ^ this.Rev) * 397 ^ this.Build;
        }

        public static bool IsNullOrEmpty(FirmwareRevision revision)
        {
            // The cast to object avoids calling the overloaded == operator.
            return (object)revision == null || revision.Format == FormatType.Empty;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "IsNullOrEmpty validates paramter 'other'")]
        public bool Equals(FirmwareRevision other)
        {
            // Null and empty compare equal to each other.
            if (IsNullOrEmpty(other))
            {
                // An empty this therefore equals a null or empty other, and a non-empty this
                // equals neither.
                return IsNullOrEmpty(this);
            }

            if (other.Format != FormatType.Unrecognized && this.Format != FormatType.Unrecognized)
            {
                // Standard and date-based values are compared by parts alone, across formats.
                return this.Major.Equals(other.Major) &&
                        this.Minor.Equals(other.Minor) &&
                        this.Rev.Equals(other.Rev) &&
                        this.Build.Equals(other.Build);
            }

            // Unrecognized revisions are equal only to unrecognized ones with identical text.
            return (this.Format == FormatType.Unrecognized && this.Value.Equals(other.Value));
        }

        public override bool Equals(object obj)
        {
            if (object.Equals(obj, null))
            {
                // Unlike Equals(FirmwareRevision), a null object gives false here even when this
                // revision is empty.
                return false;
            }

            if (obj is string)
            {
                // Strings are parsed first, so this equals "2.1.0" when this was built from "2.1".
                return this.Equals((string)obj);
            }

            // Any other type becomes null through the as cast, so it equals this only when this is
            // empty.
            return this.Equals(obj as FirmwareRevision);
        }

        public bool Equals(string other)
        {
            // A null or empty string parses to Empty, so an empty revision equals both.
            return this.Equals(new FirmwareRevision(other));
        }

        public static bool Equals(FirmwareRevision current, FirmwareRevision other)
        {
            if ((object)current != null)
            {
                // A null current equals only a null other. Equals(null, empty) is false, while
                // Equals(empty, null) is true through the instance path.
                return current.Equals(other);
            }
            return (object)other == null;
        }

        public static bool Equals(FirmwareRevision current, string value)
        {
            if ((object)current != null)
            {
                return current.Equals(value);
            }
            // With current null, only a null string matches; an empty string does not.
            return value == null;
        }

        public static bool Equals(FirmwareRevision current, object other)
        {
            if ((object)current != null)
            {
                return current.Equals(other);
            }
            return other == null;
        }

        public static bool Equals(string value, FirmwareRevision other)
        {
            if ((object)other != null)
            {
                // Arguments are swapped so the instance Equals runs on the revision side.
                return other.Equals(value);
            }
            return value == null;
        }

        public static bool Equals(object other, FirmwareRevision current)
        {
            if ((object)current != null)
            {
                return current.Equals(other);
            }
            return other == null;
        }

        public static bool operator ==(FirmwareRevision current, FirmwareRevision other)
        {
            // Both == and != go through the static Equals, which accepts a null left side without
            // calling a member on it.
            return FirmwareRevision.Equals(current, other);
        }

        public static bool operator !=(FirmwareRevision current, FirmwareRevision other)
        {
            return !FirmwareRevision.Equals(current, other);
        }

        public static bool operator ==(FirmwareRevision current, string value)
        {
            return FirmwareRevision.Equals(current, value);
        }

        public static bool operator !=(FirmwareRevision current, string value)
        {
            return !FirmwareRevision.Equals(current, value);
        }

        public static bool operator ==(FirmwareRevision current, object other)
        {
            return FirmwareRevision.Equals(current, other);
        }

        public static bool operator !=(FirmwareRevision current, object other)
        {
            return !FirmwareRevision.Equals(current, other);
        }

        public static bool operator ==(string value, FirmwareRevision other)
        {
            return FirmwareRevision.Equals(other, value);
        }

        public static bool operator !=(string value, FirmwareRevision other)
        {
            return !FirmwareRevision.Equals(other, value);
        }

        public static bool operator ==(object other, FirmwareRevision current)
        {
            return FirmwareRevision.Equals(current, other);
        }

        public static bool operator !=(object other, FirmwareRevision current)
        {
            return !FirmwareRevision.Equals(current, other);
        }

        /// <summary>
        /// Any non-null object counts as greater than an empty current, even before its type is
        /// checked.
        /// </summary>
        public static int Compare(FirmwareRevision current, object obj)
        {
            if (FirmwareRevision.IsNullOrEmpty(current))
            {
                if (!object.Equals(obj, null)) return -1;
                return 0;
            }

            if (object.Equals(obj, null))
            {
                return 1;
            }

            if (obj is FirmwareRevision)
            {
                // Dispatches on the runtime type to the typed overloads, and a string is parsed
                // there.
                return FirmwareRevision.Compare(current, obj as FirmwareRevision);
            }

            if (obj is string)
            {
                return FirmwareRevision.Compare(current, obj as string);
            }

            // Any other type is not ordered at all and raises ArgumentException.
            throw new ArgumentException(
                "Instance of the FirmwareRevision class can only be compared to instances of the FirmwareRevision or string classes.",
                "obj");
        }

        public static int Compare(FirmwareRevision current, string other)
        {
            // A null or empty string parses to Empty, which orders before every non-empty
            // revision.
            return FirmwareRevision.Compare(current, new FirmwareRevision(other));
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "IsNullOrEmpty validates parameter 'current'")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "IsNullOrEmpty validates parameter 'other'")]
        public static int Compare(FirmwareRevision current, FirmwareRevision other)
        {
            if (FirmwareRevision.IsNullOrEmpty(current))
            {
                // An empty current is less than any non-empty other, and equal to another empty or
                // null one.
                if (!FirmwareRevision.IsNullOrEmpty(other)) return -1;
                return 0;
            }

            if (FirmwareRevision.IsNullOrEmpty(other))
            {
                return 1;
            }

            // Ordering is: empty, then unrecognized, then parsed revisions; unrecognized values
            // are ordered among themselves by ordinal text comparison.
            if (other.Format != FormatType.Unrecognized)
            {
                if (current.Format != FormatType.Unrecognized)
                {
                    // Parts are compared most significant first. For example, 2.10 is greater than
                    // 2.9, and 2.1 is less than 2.1.0-1, which has Build 1.
                    int compare = current.Major.CompareTo(other.Major);
                    if (compare != 0) return compare;

                    compare = current.Minor.CompareTo(other.Minor);
                    if (compare != 0) return compare;

                    compare = current.Rev.CompareTo(other.Rev);
                    if (compare != 0) return compare;

                    compare = current.Build.CompareTo(other.Build);
                    return compare;
                }

                // Here current is unrecognized and other is parsed, so current is greater.
                // Unrecognized values therefore sort after every parsed revision.
                return 1;
            }
            else if (current.Format == FirmwareRevision.FormatType.Unrecognized)
            {
                // Ordinal comparison orders by character code, so "B" sorts before "a". The result
                // may be any signed number, not only -1, 0 or 1.
                return string.Compare(current.Value, other.Value, StringComparison.Ordinal);
            }

            // Here current is parsed and other is unrecognized, so current is the smaller one.
            return -1;
        }

        public int CompareTo(object obj)
        {
            // Throws ArgumentException for types other than FirmwareRevision or string, as Compare
            // does.
            return FirmwareRevision.Compare(this, obj);
        }

        public int CompareTo(string other)
        {
            return FirmwareRevision.Compare(this, other);
        }

        public int CompareTo(FirmwareRevision other)
        {
            return FirmwareRevision.Compare(this, other);
        }

        public static bool operator <(FirmwareRevision current, FirmwareRevision other)
        {
            // Ordering operators test only the sign of Compare, so the magnitude of an ordinal
            // text result does not matter.
            return FirmwareRevision.Compare(current, other) < 0;
        }

        public static bool operator >(FirmwareRevision current, FirmwareRevision other)
        {
            return FirmwareRevision.Compare(current, other) > 0;
        }

        public static bool operator <(FirmwareRevision current, string value)
        {
            return FirmwareRevision.Compare(current, value) < 0;
        }

        public static bool operator >(FirmwareRevision current, string value)
        {
            return FirmwareRevision.Compare(current, value) > 0;
        }

        public static bool operator <(FirmwareRevision current, object other)
        {
            return FirmwareRevision.Compare(current, other) < 0;
        }

        public static bool operator >(FirmwareRevision current, object other)
        {
            return FirmwareRevision.Compare(current, other) > 0;
        }

        /// <summary>
        /// These reversed operators swap the comparison, so string &lt; revision holds when the
        /// revision compares greater.
        /// </summary>
        public static bool operator <(string value, FirmwareRevision other)
        {
            return FirmwareRevision.Compare(other, value) > 0;
        }

        public static bool operator >(string value, FirmwareRevision other)
        {
            return FirmwareRevision.Compare(other, value) < 0;
        }

        public static bool operator <(object other, FirmwareRevision current)
        {
            // The revision is passed first and the sign test is reversed, as in the string form
            // above. An unsupported object type throws inside Compare.
            return FirmwareRevision.Compare(current, other) > 0;
        }

        public static bool operator >(object other, FirmwareRevision current)
        {
            return FirmwareRevision.Compare(current, other) < 0;
        }

        public static bool operator <=(FirmwareRevision current, FirmwareRevision other)
        {
            // A null on either side is handled in Compare, where null orders the same as empty.
            return FirmwareRevision.Compare(current, other) <= 0;
        }

        public static bool operator >=(FirmwareRevision current, FirmwareRevision other)
        {
            return FirmwareRevision.Compare(current, other) >= 0;
        }

        public static bool operator <=(FirmwareRevision current, string value)
        {
            return FirmwareRevision.Compare(current, value) <= 0;
        }

        public static bool operator >=(FirmwareRevision current, string value)
        {
            return FirmwareRevision.Compare(current, value) >= 0;
        }

        public static bool operator <=(FirmwareRevision current, object other)
        {
            return FirmwareRevision.Compare(current, other) <= 0;
        }

        public static bool operator >=(FirmwareRevision current, object other)
        {
            return FirmwareRevision.Compare(current, other) >= 0;
        }

        /// <summary>
        /// Reversed operators swap the comparison, so equal values make string &lt;= revision true.
        /// </summary>
        public static bool operator <=(string value, FirmwareRevision other)
        {
            return FirmwareRevision.Compare(other, value) >= 0;
        }

        public static bool operator >=(string value, FirmwareRevision other)
        {
            return FirmwareRevision.Compare(other, value) <= 0;
        }

        public static bool operator <=(object other, FirmwareRevision current)
        {
            return FirmwareRevision.Compare(current, other) >= 0;
        }

        public static bool operator >=(object other, FirmwareRevision current)
        {
            return FirmwareRevision.Compare(current, other) <= 0;
        }

        private void Assign(FirmwareRevision other)
        {
            // Reads every property of other, so other must not be null.
            this.Initialize(other.Value, other.Format, other.Major, other.Minor, other.Rev, other.Build);
        }

        /// <summary>
        /// Null and empty give format Empty with zeros; unrecognized text gets -1 in all four
        /// parts.
        /// </summary>
        private void Initialize(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Null input stores the empty string in Value, never null.
                this.Initialize(String.Empty, FormatType.Empty, 0, 0, 0, 0);
            }
            else if (this.MatchPattern(value, standardFormatPattern, FormatType.StandardVersion))
            {
                // Matched standard version
            }
            else if (this.MatchPattern(value, dateBasedFormatPattern, FormatType.DateBased))
            {
                // Matched date version revision
            }
            else
            {
                // The -1 parts are never used in comparisons, because unrecognized values are
                // compared by text.
                this.Initialize(value, FormatType.Unrecognized, -1, -1, -1, -1);
            }
        }

        /// <summary>
        /// This is the single place where all six properties are set, used by Assign, the string
        /// Initialize and MatchPattern; it does no checking.
        /// </summary>
        private void Initialize(string value, FormatType format, int major, int minor, int rev, int build)
        {
            this.Value = value;
            this.Format = format;
            this.Major = major;
            this.Minor = minor;
            this.Rev = rev;
            this.Build = build;
        }

        private bool MatchPattern(string value, string pattern, FormatType formatType)
        {
            // Both patterns are anchored with ^ and $, so surrounding spaces or extra text make
            // the match fail. An eight-digit string has no dot, so it can match only the
            // date-based pattern even though the standard one is tried first.
            Match match = Regex.Match(value, pattern);
            if (match.Success)
            {
                // In the standard pattern, the optional Rev group is tried before the build
                // separator. So 2.1.3 sets Rev 3, while 2.1-3 leaves Rev unmatched and sets Build
                // 3.
                var majorGroup = match.Groups["Major"];
                var minorGroup = match.Groups["Minor"];
                var revGroup = match.Groups["Rev"];
                var buildGroup = match.Groups["Build"];
                // Digit runs beyond int range make Convert.ToInt32 throw OverflowException out of
                // the constructor. Only the standard pattern allows runs that long.
                var major = Convert.ToInt32(majorGroup.Value, CultureInfo.InvariantCulture);
                var minor = Convert.ToInt32(minorGroup.Value, CultureInfo.InvariantCulture);
                // Missing revision or build parts default to 0, so 2.1 parses as 2.1.0.0.
                var rev = revGroup.Success ? Convert.ToInt32(revGroup.Value, CultureInfo.InvariantCulture) : 0;
                var build = buildGroup.Success ? Convert.ToInt32(buildGroup.Value, CultureInfo.InvariantCulture) : 0;
                // Value keeps the original text, including the leading zeros of a date-based form.
                this.Initialize(value, formatType, major, minor, rev, build);
            }
            
            // On failure nothing is assigned, so Initialize can go on to try the next pattern.
            return match.Success;
        }

        /// <summary>
        /// Empty is the first member and so the enum's default value.
        /// </summary>
        public enum FormatType
        {
            Empty,
            StandardVersion,
            DateBased,
            /// <summary>
            /// Unrecognized is the only format whose Equals, GetHashCode and ordering among its own
            /// kind use Value instead of the parts.
            /// </summary>
            Unrecognized
        }
    }
}
