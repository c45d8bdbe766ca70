using System;
using System.Collections.Generic;
using System.Text;

namespace ZALRELIN
{
    /// <summary>
    /// Matching phone numbers written in different ways ("+86 138-0013-8000", "13800138000").
    /// Handles that are e-mail addresses (iMessage) match only themselves, ignoring case.
    /// </summary>
    public static class PhoneNumberUtils
    {
        /// <summary>Digits a loose comparison looks at, from the end.</summary>
        private const int MinMatch = 7;

        private static bool IsEmail(string value)
        {
            return value.IndexOf('@') >= 0;
        }

        private static bool IsDialable(char c)
        {
            return (c >= '0' && c <= '9') || c == '+' || c == '*' || c == '#';
        }

        /// <summary>
        /// The number without its separators (spaces, '-', '.', brackets...): only digits, '+',
        /// '*' and '#' stay. An e-mail handle is only trimmed. Null stays null.
        /// </summary>
        public static string stripSeparators(string number)
        {
            if (number == null)
                return null;
            if (IsEmail(number))
                return number.Trim();
            StringBuilder sb = new StringBuilder(number.Length);
            foreach (char c in number)
            {
                if (IsDialable(c))
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private static string Digits(string number)
        {
            StringBuilder sb = new StringBuilder(number.Length);
            foreach (char c in number)
            {
                if (c >= '0' && c <= '9')
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Whether two numbers are the same. Strictly, the digits must be equal, except that the
        /// longer may carry before them an international prefix ('+' or "00" and a country code of
        /// up to 3 digits) or a national trunk '0'. Loosely, the last 7 digits are enough (all of
        /// them when a number is shorter).
        /// </summary>
        public static bool compare(string a, string b, bool strict)
        {
            if (a == null || b == null)
                return false;
            if (IsEmail(a) || IsEmail(b))
                return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
            string da = Digits(a);
            string db = Digits(b);
            if (da.Length == 0 || db.Length == 0)
                return false;
            if (da == db)
                return true;
            if (!strict)
            {
                if (da.Length < MinMatch || db.Length < MinMatch)
                    return false;
                return string.CompareOrdinal(da, da.Length - MinMatch, db, db.Length - MinMatch, MinMatch) == 0;
            }
            string longer = da.Length > db.Length ? a : b;
            string shorter = da.Length > db.Length ? b : a;
            string dLong = da.Length > db.Length ? da : db;
            string core = da.Length > db.Length ? db : da;
            string shortRaw = stripSeparators(shorter);
            if (shortRaw.StartsWith("0", StringComparison.Ordinal) && !shortRaw.StartsWith("00", StringComparison.Ordinal))
                core = core.Substring(1);
            if (core.Length < MinMatch || !dLong.EndsWith(core, StringComparison.Ordinal))
                return false;
            string prefix = dLong.Substring(0, dLong.Length - core.Length);
            string longRaw = stripSeparators(longer);
            if (longRaw.StartsWith("+", StringComparison.Ordinal))
                return prefix.Length >= 1 && prefix.Length <= 3;
            if (longRaw.StartsWith("00", StringComparison.Ordinal))
                return prefix.StartsWith("00", StringComparison.Ordinal) && prefix.Length <= 5;
            return prefix == "0";
        }

        /// <summary>Whether the list holds a number strictly the same as <paramref name="number"/>.</summary>
        public static bool ContainsStrictly(string number, List<string> numbers)
        {
            return FindStrictly(number, numbers) != null;
        }

        /// <summary>The first number of the list strictly the same as <paramref name="number"/>, or null.</summary>
        public static string FindStrictly(string number, List<string> numbers)
        {
            if (numbers == null)
                return null;
            foreach (string n in numbers)
            {
                if (compare(number, n, true))
                    return n;
            }
            return null;
        }
    }
}
