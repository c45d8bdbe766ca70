/*
 * Casts an object to SKF, throwing InvalidCastException for incompatible values.
 */
using System;
using ZALRELIN.Sync.Video;

namespace A
{
    internal sealed class LRF
    {
        internal static SKF I(System.Object value)
        {
            return (SKF)value;
        }
    }
}
