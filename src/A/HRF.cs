/*
 * Converts an object to DGE with as, yielding null otherwise.
 */
using System;

namespace A
{
    internal sealed class HRF
    {
        internal static DGE I(System.Object value)
        {
            return value as DGE;
        }
    }
}
