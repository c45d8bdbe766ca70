/*
 * Returns the element count of an SRH array as nuint.
 */
using System;

namespace A
{
    internal sealed class FRF
    {
        internal static nuint I(SRH[] array)
        {
            return (nuint)array.Length;
        }
    }
}
