using System.Collections.Generic;

namespace System
{
    /// <summary>
    /// String helpers that accept null.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>The values' text joined with the separator ("2048,2056").</summary>
        public static string Join<T>(string separator, IEnumerable<T> values)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }

        /// <summary>The text in lower case (invariant culture); null stays null.</summary>
        public static string SafeToLower(string value)
        {
            return value == null ? null : value.ToLowerInvariant();
        }

        /// <summary>
        /// The text after the first <paramref name="c"/> ("E:me@mail.com" and ':' give
        /// "me@mail.com"); the text itself when it has no <paramref name="c"/>.
        /// </summary>
        public static string TrimBefore(string value, char c)
        {
            if (value == null)
                return null;
            int i = value.IndexOf(c);
            return i < 0 ? value : value.Substring(i + 1);
        }

        /// <summary>
        /// The text less <paramref name="suffix"/> at its end ("abc:username" and ":username" give
        /// "abc"); the text itself when it does not end with it.
        /// </summary>
        public static string RemoveEnd(this string value, string suffix)
        {
            if (value == null || string.IsNullOrEmpty(suffix) || !value.EndsWith(suffix, StringComparison.Ordinal))
                return value;
            return value.Substring(0, value.Length - suffix.Length);
        }

        /// <summary>
        /// The text less <paramref name="prefix"/> at its start ("/var/mobile/Media/a.png" and
        /// "/var/mobile/" give "Media/a.png"); the text itself when it does not start with it.
        /// </summary>
        public static string RemoveStart(this string value, string prefix)
        {
            if (value == null || string.IsNullOrEmpty(prefix) || !value.StartsWith(prefix, StringComparison.Ordinal))
                return value;
            return value.Substring(prefix.Length);
        }

        /// <summary>
        /// True when the text holds no U+FFFD, the character a decoder puts for bytes it could
        /// not read (a tag written in another code page); null and empty text pass.
        /// </summary>
        public static bool CheckReplacementChar(this string value)
        {
            return value == null || value.IndexOf('\uFFFD') < 0;
        }

        /// <summary>The outcome as a word for logs: "Successful" or "Failed".</summary>
        public static string ToStatusString(this bool success)
        {
            return success ? "Successful" : "Failed";
        }
    }
}
