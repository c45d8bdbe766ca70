/*
 * Returns the element count of a WEB.VEB array as nuint.
 */
using System;

namespace A
{
    internal sealed class MRF
    {
        internal static nuint I(WEB.VEB[] array)
        {
            return (nuint)array.Length;
        }
    }
}
