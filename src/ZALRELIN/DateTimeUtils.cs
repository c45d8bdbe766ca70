using System;
using System.Globalization;

namespace ZALRELIN
{
    /// <summary>
    /// Conversions between DateTime and the epoch-based times the device's databases keep: seconds
    /// since 1970-01-01 UTC (Unix) and seconds since 2001-01-01 UTC (Apple's reference date).
    /// A stored 0 means "no time" and reads as DateTime.MinValue; DateTime.MinValue writes as 0.
    /// Without a DateTimeKind, a time is read as local time.
    /// </summary>
    public static class DateTimeUtils
    {
        private static readonly DateTime Epoch1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime Epoch2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Seconds from 1970 to 2001.</summary>
        private const double Seconds1970To2001 = 978307200d;

        /// <summary>
        /// Newer message databases keep their 2001-based times in nanoseconds; any value above this
        /// (about the year 5000 in seconds) is taken as nanoseconds.
        /// </summary>
        private const long NanosecondsThreshold = 100000000000L;

        private static DateTime FromEpoch(DateTime epoch, double seconds, DateTimeKind kind)
        {
            if (seconds == 0d || double.IsNaN(seconds))
                return DateTime.MinValue;
            double maxSeconds = (DateTime.MaxValue - epoch).TotalSeconds;
            double minSeconds = (DateTime.MinValue - epoch).TotalSeconds;
            if (seconds >= maxSeconds || seconds <= minSeconds)
                return DateTime.MinValue;
            DateTime utc = epoch.AddTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
            return kind == DateTimeKind.Utc ? utc : utc.ToLocalTime();
        }

        private static double ToEpoch(DateTime epoch, DateTime time)
        {
            if (time == DateTime.MinValue)
                return 0d;
            DateTime utc = time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
            return (utc - epoch).TotalSeconds;
        }

        /// <summary>Local time of a number of seconds since 1970 (Unix time).</summary>
        public static DateTime DateTimeFrom1970(double seconds)
        {
            return FromEpoch(Epoch1970, seconds, DateTimeKind.Local);
        }

        /// <summary>Local time of a number of seconds since 1970 (Unix time).</summary>
        public static DateTime DateTimeFrom1970(long seconds)
        {
            return FromEpoch(Epoch1970, seconds, DateTimeKind.Local);
        }

        /// <summary>Local time of a number of seconds since 2001.</summary>
        public static DateTime DateTimeFrom2001(double seconds)
        {
            return FromEpoch(Epoch2001, seconds, DateTimeKind.Local);
        }

        /// <summary>
        /// Time of a number of seconds since 2001, as UTC when <paramref name="kind"/> is Utc and as
        /// local time otherwise.
        /// </summary>
        public static DateTime DateTimeFrom2001(double seconds, DateTimeKind kind)
        {
            return FromEpoch(Epoch2001, seconds, kind);
        }

        /// <summary>
        /// Local time of a whole 2001-based value: seconds, or nanoseconds as newer message
        /// databases keep them (told apart by size).
        /// </summary>
        public static DateTime DateTimeFrom2001(long value)
        {
            double seconds = Math.Abs(value) > NanosecondsThreshold ? value / 1000000000d : value;
            return FromEpoch(Epoch2001, seconds, DateTimeKind.Local);
        }

        /// <summary>Local time of a value in Apple's epoch (seconds since 2001), as address book records keep it.</summary>
        public static DateTime DateTimeFromEpoch(double seconds)
        {
            return FromEpoch(Epoch2001, seconds, DateTimeKind.Local);
        }

        /// <summary>
        /// Local time of a value whose epoch is not known: a value above the seconds from 1970 to
        /// 2001 is taken as Unix time (any date after 2001), a smaller one as seconds since 2001
        /// (dates up to 2032).
        /// </summary>
        public static DateTime SmartToDateTime(double seconds)
        {
            return seconds > Seconds1970To2001 ? DateTimeFrom1970(seconds) : DateTimeFrom2001(seconds);
        }

        /// <summary>
        /// Parses a date written as text (invariant culture, then the current one); gives
        /// <paramref name="defaultValue"/> when it is empty or not a date.
        /// </summary>
        public static DateTime DateTimeFromString(string value, DateTime defaultValue)
        {
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            DateTime result;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out result)
                || DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out result))
                return result;
            return defaultValue;
        }

        /// <summary>Seconds since 1970 (Unix time) of a time; an Unspecified time counts as local.</summary>
        public static double ToEpoch1970(this DateTime time)
        {
            return ToEpoch(Epoch1970, time);
        }

        /// <summary>Seconds since 2001 of a time; an Unspecified time counts as local.</summary>
        public static double ToEpoch2001(DateTime time)
        {
            return ToEpoch(Epoch2001, time);
        }

        /// <summary>
        /// Whether a time can be set on a file: neither DateTime.MinValue nor MaxValue, and not
        /// before 1601-01-01, the earliest file time Windows takes.
        /// </summary>
        public static bool CheckIsValidFileTime(this DateTime time)
        {
            if (time == DateTime.MinValue || time == DateTime.MaxValue)
                return false;
            DateTime utc = time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
            return utc >= new DateTime(1601, 1, 2, 0, 0, 0, DateTimeKind.Utc) && utc.Year < 9999;
        }
    }
}
