using System;
using System.Globalization;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// A dotted version of two to four parts. Missing parts read as -1 (as in System.Version) but
    /// compare as 0, so 1.0 equals 1.0.0.0; ToString gives back the parsed form, so stored
    /// versions round-trip.
    /// </summary>
    [Serializable]
    public class AstVersion : AstComparable<AstVersion>
    {
        public static readonly AstVersion MinValue = new AstVersion(0, 0);
        /// <summary>
        /// Not lower than any version whose parts are all non-negative.
        /// </summary>
        public static readonly AstVersion MaxValue = new AstVersion(int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue);

        public AstVersion() : this(0, 0) { }

        public AstVersion(int major, int minor) : this(major, minor, -1, -1) { }

        public AstVersion(int major, int minor, int build) : this(major, minor, build, -1) { }

        public AstVersion(int major, int minor, int build, int revision)
        {
            Major = major;
            Minor = minor;
            Build = build;
            // Example: (1, 2, -1, 5) keeps Revision at -1 and prints "1.2".
            Revision = build < 0 ? -1 : revision;
        }

        /// <summary>
        /// Parses "major.minor[.build[.revision]]"; throws on anything else.
        /// </summary>
        public AstVersion(string version)
        {
            // Whitespace is trimmed first. Text that Version rejects, such as "1" or "1.x",
            // throws.
            var v = Version.Parse(version.Trim());
            Major = v.Major;
            Minor = v.Minor;
            Build = v.Build;
            Revision = v.Revision;
        }

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Build { get; private set; }
        public int Revision { get; private set; }

        /// <summary>
        /// Major and minor only.
        /// </summary>
        public AstVersion ShortVersion => new AstVersion(Major, Minor);

        public static bool TryParse(string text, out AstVersion version)
        {
            version = null;
            // Null or unparsable text returns false and leaves version null instead of throwing.
            if (text == null || !Version.TryParse(text.Trim(), out Version v))
            {
                return false;
            }

            version = (AstVersion)v;
            return true;
        }

        public static explicit operator AstVersion(Version version)
        {
            // A null Version maps to null. Its -1 build and revision carry over as absent parts.
            return version == null ? null : new AstVersion(version.Major, version.Minor, version.Build, version.Revision);
        }

        public static bool operator <=(AstVersion that, AstVersion other)
        {
            return Compare(that, other) <= 0;
        }

        public static bool operator >=(AstVersion that, AstVersion other)
        {
            return Compare(that, other) >= 0;
        }

        public override int GetHashCode()
        {
            // Build and revision are clamped as in the comparison, so versions that compare equal
            // share a hash.
            return ((Major * 397 ^ Minor) * 397 ^ Math.Max(Build, 0)) * 397 ^ Math.Max(Revision, 0);
        }

        public override string ToString()
        {
            string text = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Major, Minor);
            if (Build >= 0)
            {
                text += "." + Build.ToString(CultureInfo.InvariantCulture);
                if (Revision >= 0)
                {
                    text += "." + Revision.ToString(CultureInfo.InvariantCulture);
                }
            }

            return text;
        }

        protected override int CompareToValidInstance(AstVersion other)
        {
            int result = Major.CompareTo(other.Major);
            result = result != 0 ? result : Minor.CompareTo(other.Minor);
            result = result != 0 ? result : Math.Max(Build, 0).CompareTo(Math.Max(other.Build, 0));
            return result != 0 ? result : Math.Max(Revision, 0).CompareTo(Math.Max(other.Revision, 0));
        }
    }
}
