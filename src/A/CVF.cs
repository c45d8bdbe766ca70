/*
 * Converts an object to RLF using as, yielding null on mismatch.
 */
using System;

namespace A
{
    internal sealed class CVF
    {
        internal static RLF I(System.Object value)
        {
            return value as RLF;
        }
    }
}
