/*
 * Allocates an IMF array of the given length with default elements.
 */
using System;

namespace A
{
    internal sealed class PUF
    {
        internal static IMF[] I(System.Int32 length)
        {
            return new IMF[length];
        }
    }
}
