/*
 * Returns the element count of an XLF array as nuint.
 */
using System;

namespace A
{
    internal sealed class EVF
    {
        internal static nuint I(XLF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
