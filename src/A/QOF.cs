/*
 * Converts an object to DKH with as, yielding null otherwise.
 */
using System;

namespace A
{
    internal sealed class QOF
    {
        internal static DKH I(System.Object value)
        {
            return value as DKH;
        }
    }
}
