/*
 * Allocates a zero-filled byte array of the given length.
 */
using System;

namespace A
{
    internal sealed class MOF
    {
        internal static System.Byte[] I(System.Int32 length)
        {
            return new System.Byte[length];
        }
    }
}
