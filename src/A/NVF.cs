/*
 * Allocates an XLF array of the given length with default elements.
 */
using System;

namespace A
{
    internal sealed class NVF
    {
        internal static XLF[] I(System.Int32 length)
        {
            return new XLF[length];
        }
    }
}
