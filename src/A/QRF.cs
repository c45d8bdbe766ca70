/*
 * Returns the element count of an SDF.EDF array as nuint.
 */
using System;

namespace A
{
    internal sealed class QRF
    {
        internal static nuint I(SDF.EDF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
