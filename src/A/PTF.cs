/*
 * Returns the element count of an RHF.JHF array as nuint.
 */
using System;

namespace A
{
    internal sealed class PTF
    {
        internal static nuint I(RHF.JHF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
