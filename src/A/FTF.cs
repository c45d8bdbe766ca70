/*
 * Casts an object to LKF, throwing InvalidCastException on incompatible values.
 */
using System;
using ZALRELIN.Sync.Music;

namespace A
{
    internal sealed class FTF
    {
        internal static LKF I(System.Object value)
        {
            return (LKF)value;
        }
    }
}
