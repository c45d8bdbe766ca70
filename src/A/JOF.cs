/*
 * Converts an object to ILJ with as, giving null on mismatch.
 */
using System;

namespace A
{
    internal sealed class JOF
    {
        internal static ILJ I(System.Object value)
        {
            return value as ILJ;
        }
    }
}
