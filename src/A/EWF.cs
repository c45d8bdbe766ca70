/*
 * Returns the length of a CultureInfo array as a native unsigned integer.
 */
using System;
using System.Globalization;

namespace A
{
    internal sealed class EWF
    {
        internal static nuint I(CultureInfo[] array)
        {
            return (nuint)array.Length;
        }
    }
}
