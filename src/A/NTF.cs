/*
 * Returns the value as a byte array, or null otherwise.
 */
using System;

namespace A
{
    internal sealed class NTF
    {
        internal static System.Byte[] I(System.Object value)
        {
            return value as System.Byte[];
        }
    }
}
