/*
 * Converts an object to GLJ with as; BVF is the throwing variant.
 */
using System;

namespace A
{
    internal sealed class NOF
    {
        internal static GLJ I(System.Object value)
        {
            return value as GLJ;
        }
    }
}
