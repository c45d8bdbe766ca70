/*
 * Returns the element count of a VFF array as nuint.
 */
using System;

namespace A
{
    internal sealed class BQF
    {
        internal static nuint I(VFF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
