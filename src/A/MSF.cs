/*
 * Returns the element count of a QGF array as nuint.
 */
using System;

namespace A
{
    internal sealed class MSF
    {
        internal static nuint I(QGF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
