/*
 * Allocates a VLF array of the given length with default elements.
 */
using System;

namespace A
{
    internal sealed class MVF
    {
        internal static VLF[] I(System.Int32 length)
        {
            return new VLF[length];
        }
    }
}
