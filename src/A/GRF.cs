/*
 * Returns the element count of a KFF array as nuint.
 */
using System;

namespace A
{
    internal sealed class GRF
    {
        internal static nuint I(KFF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
