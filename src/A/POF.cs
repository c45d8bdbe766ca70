/*
 * Returns the element count of a QFB array as nuint.
 */
using System;

namespace A
{
    internal sealed class POF
    {
        internal static nuint I(QFB[] array)
        {
            return (nuint)array.Length;
        }
    }
}
