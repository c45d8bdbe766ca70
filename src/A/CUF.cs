/*
 * Casts an object to ROH, throwing InvalidCastException if incompatible.
 */
using System;
using ZALRELIN.Sync.iBook;

namespace A
{
    internal sealed class CUF
    {
        internal static ROH I(System.Object value)
        {
            return (ROH)value;
        }
    }
}
