/*
 * Casts an object to a byte array; mismatches throw, unlike in NTF.
 */
using System;

namespace A
{
    internal sealed class KQF
    {
        internal static System.Byte[] I(System.Object value)
        {
            return (System.Byte[])value;
        }
    }
}
