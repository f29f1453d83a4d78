// Stand-in for the maker's common library (NationalInstruments.Common): PrecisionDateTime and
// PrecisionTimeSpan, times held as whole seconds plus a 2^-64 fraction of a second.
using System;
using System.Globalization;

namespace NationalInstruments
{
    /// <summary>
    /// A span of time in whole seconds plus a fraction in units of 2^-64 s (the fraction is never negative).
    /// </summary>
    public struct PrecisionTimeSpan : IComparable, IComparable<PrecisionTimeSpan>, IEquatable<PrecisionTimeSpan>
    {
        internal const double FractionScale = 18446744073709551616.0;

        internal readonly long WholeSecondsValue;
        internal readonly ulong FractionValue;

        internal PrecisionTimeSpan(long seconds, ulong fraction)
        {
            WholeSecondsValue = seconds;
            FractionValue = fraction;
        }

        public double TotalSeconds
        {
            get { return WholeSecondsValue + FractionValue / FractionScale; }
        }

        public static PrecisionTimeSpan FromSeconds(double seconds)
        {
            long whole;
            ulong fraction;
            Split(seconds, out whole, out fraction);
            return new PrecisionTimeSpan(whole, fraction);
        }

        internal static PrecisionTimeSpan FromTicks(long ticks)
        {
            long whole = Math.DivRem(ticks, TimeSpan.TicksPerSecond, out long rest);
            if (rest < 0)
            {
                whole--;
                rest += TimeSpan.TicksPerSecond;
            }
            return new PrecisionTimeSpan(whole, (ulong)(rest * (FractionScale / TimeSpan.TicksPerSecond)));
        }

        internal long Ticks
        {
            get { return WholeSecondsValue * TimeSpan.TicksPerSecond + FractionToTicks(FractionValue); }
        }

        internal static void Split(double seconds, out long whole, out ulong fraction)
        {
            double floor = Math.Floor(seconds);
            double scaled = (seconds - floor) * FractionScale;
            whole = (long)floor;
            fraction = scaled >= FractionScale ? ulong.MaxValue : (ulong)scaled;
        }

        internal static long FractionToTicks(ulong fraction)
        {
            return Math.Min((long)(fraction / FractionScale * TimeSpan.TicksPerSecond), TimeSpan.TicksPerSecond - 1);
        }

        internal static void Add(long s1, ulong f1, long s2, ulong f2, out long seconds, out ulong fraction)
        {
            fraction = unchecked(f1 + f2);
            seconds = s1 + s2 + (fraction < f1 ? 1 : 0);
        }

        public static PrecisionTimeSpan operator +(PrecisionTimeSpan a, PrecisionTimeSpan b)
        {
            Add(a.WholeSecondsValue, a.FractionValue, b.WholeSecondsValue, b.FractionValue, out long s, out ulong f);
            return new PrecisionTimeSpan(s, f);
        }

        public static PrecisionTimeSpan operator -(PrecisionTimeSpan a)
        {
            return a.FractionValue == 0
                ? new PrecisionTimeSpan(-a.WholeSecondsValue, 0)
                : new PrecisionTimeSpan(-a.WholeSecondsValue - 1, unchecked(0 - a.FractionValue));
        }

        public static PrecisionTimeSpan operator -(PrecisionTimeSpan a, PrecisionTimeSpan b)
        {
            return a + -b;
        }

        public static bool operator ==(PrecisionTimeSpan a, PrecisionTimeSpan b) { return a.CompareTo(b) == 0; }
        public static bool operator !=(PrecisionTimeSpan a, PrecisionTimeSpan b) { return a.CompareTo(b) != 0; }
        public static bool operator <(PrecisionTimeSpan a, PrecisionTimeSpan b) { return a.CompareTo(b) < 0; }
        public static bool operator >(PrecisionTimeSpan a, PrecisionTimeSpan b) { return a.CompareTo(b) > 0; }
        public static bool operator <=(PrecisionTimeSpan a, PrecisionTimeSpan b) { return a.CompareTo(b) <= 0; }
        public static bool operator >=(PrecisionTimeSpan a, PrecisionTimeSpan b) { return a.CompareTo(b) >= 0; }

        public int CompareTo(PrecisionTimeSpan other)
        {
            int result = WholeSecondsValue.CompareTo(other.WholeSecondsValue);
            return result != 0 ? result : FractionValue.CompareTo(other.FractionValue);
        }

        public int CompareTo(object obj)
        {
            return obj == null ? 1 : CompareTo((PrecisionTimeSpan)obj);
        }

        public bool Equals(PrecisionTimeSpan other) { return CompareTo(other) == 0; }
        public override bool Equals(object obj) { return obj is PrecisionTimeSpan && Equals((PrecisionTimeSpan)obj); }
        public override int GetHashCode() { return WholeSecondsValue.GetHashCode() ^ FractionValue.GetHashCode(); }

        public override string ToString()
        {
            return TotalSeconds.ToString("R", CultureInfo.CurrentCulture);
        }
    }

    /// <summary>
    /// A point in time: whole seconds since 0001-01-01 00:00:00 (the DateTime epoch) plus a fraction in
    /// units of 2^-64 s, and a DateTimeKind.
    /// </summary>
    public struct PrecisionDateTime : IComparable, IComparable<PrecisionDateTime>, IEquatable<PrecisionDateTime>
    {
        // Seconds from 0001-01-01 to 1904-01-01, the epoch of the timestamps stored in TDMS files.
        private const long TimestampEpochSeconds = 60052752000;

        private readonly PrecisionTimeSpan m_sinceEpoch;
        private readonly DateTimeKind m_kind;

        private PrecisionDateTime(PrecisionTimeSpan sinceEpoch, DateTimeKind kind)
        {
            m_sinceEpoch = sinceEpoch;
            m_kind = kind;
        }

        public PrecisionDateTime(double seconds)
            : this(seconds, DateTimeKind.Unspecified)
        {
        }

        public PrecisionDateTime(double seconds, DateTimeKind kind)
            : this(PrecisionTimeSpan.FromSeconds(seconds), kind)
        {
        }

        internal PrecisionDateTime(DateTime dateTime)
            : this(PrecisionTimeSpan.FromTicks(dateTime.Ticks), dateTime.Kind)
        {
        }

        public DateTimeKind Kind
        {
            get { return m_kind; }
        }

        /// <summary>Whole seconds since 0001-01-01, the DateTime epoch.</summary>
        public long WholeSeconds
        {
            get { return m_sinceEpoch.WholeSecondsValue; }
        }

        public DateTime ToDateTime()
        {
            return new DateTime(m_sinceEpoch.Ticks, m_kind);
        }

        public PrecisionDateTime ToUniversalTime()
        {
            if (m_kind == DateTimeKind.Utc)
            {
                return this;
            }
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(new DateTime(m_sinceEpoch.Ticks, DateTimeKind.Local));
            return new PrecisionDateTime(m_sinceEpoch - PrecisionTimeSpan.FromTicks(offset.Ticks), DateTimeKind.Utc);
        }

        public PrecisionDateTime ToLocalTime()
        {
            if (m_kind == DateTimeKind.Local)
            {
                return this;
            }
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(new DateTime(m_sinceEpoch.Ticks, DateTimeKind.Utc));
            return new PrecisionDateTime(m_sinceEpoch + PrecisionTimeSpan.FromTicks(offset.Ticks), DateTimeKind.Local);
        }

        /// <summary>Seconds since 1904-01-01 and the 2^-64 fraction of the second.</summary>
        public void ToLabViewTime(out long seconds, out ulong fraction)
        {
            seconds = m_sinceEpoch.WholeSecondsValue - TimestampEpochSeconds;
            fraction = m_sinceEpoch.FractionValue;
        }

        public static PrecisionDateTime FromLabViewTime(long seconds, ulong fraction, DateTimeKind kind)
        {
            return new PrecisionDateTime(new PrecisionTimeSpan(seconds + TimestampEpochSeconds, fraction), kind);
        }

        public static PrecisionDateTime operator +(PrecisionDateTime time, PrecisionTimeSpan span)
        {
            return new PrecisionDateTime(time.m_sinceEpoch + span, time.m_kind);
        }

        public static PrecisionDateTime operator -(PrecisionDateTime time, PrecisionTimeSpan span)
        {
            return new PrecisionDateTime(time.m_sinceEpoch - span, time.m_kind);
        }

        public static PrecisionTimeSpan operator -(PrecisionDateTime a, PrecisionDateTime b)
        {
            return a.m_sinceEpoch - b.m_sinceEpoch;
        }

        public static bool operator ==(PrecisionDateTime a, PrecisionDateTime b) { return a.CompareTo(b) == 0; }
        public static bool operator !=(PrecisionDateTime a, PrecisionDateTime b) { return a.CompareTo(b) != 0; }
        public static bool operator <(PrecisionDateTime a, PrecisionDateTime b) { return a.CompareTo(b) < 0; }
        public static bool operator >(PrecisionDateTime a, PrecisionDateTime b) { return a.CompareTo(b) > 0; }
        public static bool operator <=(PrecisionDateTime a, PrecisionDateTime b) { return a.CompareTo(b) <= 0; }
        public static bool operator >=(PrecisionDateTime a, PrecisionDateTime b) { return a.CompareTo(b) >= 0; }

        public int CompareTo(PrecisionDateTime other) { return m_sinceEpoch.CompareTo(other.m_sinceEpoch); }
        public int CompareTo(object obj) { return obj == null ? 1 : CompareTo((PrecisionDateTime)obj); }
        public bool Equals(PrecisionDateTime other) { return CompareTo(other) == 0; }
        public override bool Equals(object obj) { return obj is PrecisionDateTime && Equals((PrecisionDateTime)obj); }
        public override int GetHashCode() { return m_sinceEpoch.GetHashCode(); }

        public override string ToString()
        {
            return ToDateTime().ToString("o", CultureInfo.InvariantCulture);
        }
    }
}
