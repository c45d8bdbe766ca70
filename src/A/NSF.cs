/*
 * Returns the element count of a TGF array as nuint.
 */
using System;

namespace A
{
    internal sealed class NSF
    {
        internal static nuint I(TGF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
