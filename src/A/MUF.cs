/*
 * Casts an object to IKF, throwing InvalidCastException for incompatible values.
 */
using System;
using ZALRELIN.Sync.Info;

namespace A
{
    internal sealed class MUF
    {
        internal static IKF I(System.Object value)
        {
            return (IKF)value;
        }
    }
}
