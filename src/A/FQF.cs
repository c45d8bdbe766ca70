/*
 * Casts an object to TDF, throwing InvalidCastException for incompatible values.
 */
using System;
using ZALRELIN.Sync.Photos;

namespace A
{
    internal sealed class FQF
    {
        internal static TDF I(System.Object value)
        {
            return (TDF)value;
        }
    }
}
