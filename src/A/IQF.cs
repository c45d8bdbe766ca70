/*
 * Casts an object to UDF, throwing InvalidCastException for incompatible values.
 */
using System;
using ZALRELIN.Sync.Bookmarks;

namespace A
{
    internal sealed class IQF
    {
        internal static UDF I(System.Object value)
        {
            return (UDF)value;
        }
    }
}
