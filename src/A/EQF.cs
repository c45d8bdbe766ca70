/*
 * Returns the element count of an SDF array as nuint.
 */
using System;

namespace A
{
    internal sealed class EQF
    {
        internal static nuint I(SDF[] array)
        {
            return (nuint)array.Length;
        }
    }
}
