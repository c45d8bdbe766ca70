/*
 * Returns the element count of a TDF array as nuint.
 */
using System;

namespace A
{
    internal sealed class GQF
    {
        internal static nuint I(TDF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
