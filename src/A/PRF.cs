/*
 * Returns the element count of an SDF.ADF array as nuint.
 */
using System;

namespace A
{
    internal sealed class PRF
    {
        internal static nuint I(SDF.ADF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
