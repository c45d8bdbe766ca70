/*
 * Allocates a char array of the given length, filled with zero characters.
 */
using System;

namespace A
{
    internal sealed class GOF
    {
        internal static System.Char[] I(System.Int32 length)
        {
            return new System.Char[length];
        }
    }
}
