/*
 * Allocates a long array of the given length, every element zero.
 */
using System;

namespace A
{
    internal sealed class GSF
    {
        internal static System.Int64[] I(System.Int32 length)
        {
            return new System.Int64[length];
        }
    }
}
