/*
 * Returns a byte array's length as a native unsigned integer.
 */
using System;

namespace A
{
    internal sealed class BOF
    {
        internal static nuint I(System.Byte[] array)
        {
            return (nuint)array.Length;
        }
    }
}
