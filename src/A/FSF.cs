/*
 * Returns the length of a long array as a native unsigned integer.
 */
using System;

namespace A
{
    internal sealed class FSF
    {
        internal static nuint I(System.Int64[] array)
        {
            return (nuint)array.Length;
        }
    }
}
