using System;

namespace ZALRELIN.Common
{
    /// <summary>
    /// Extension methods on strings that accept null.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The text without <paramref name="prefix"/> at its start (ordinal comparison):
        /// "/var/mobile/Media/a.png" less "/var/mobile/" gives "Media/a.png". Text that does not
        /// start with the prefix comes back as it is; null stays null.
        /// </summary>
        public static string RemoveStart(this string value, string prefix)
        {
            if (value == null || string.IsNullOrEmpty(prefix) || !value.StartsWith(prefix, StringComparison.Ordinal))
            {
                return value;
            }
            return value.Substring(prefix.Length);
        }
    }
}
