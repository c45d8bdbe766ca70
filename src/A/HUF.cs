/*
 * Casts an object to FKF, throwing InvalidCastException for incompatible values.
 */
using System;
using ZALRELIN.Device.IOS.Info;

namespace A
{
    internal sealed class HUF
    {
        internal static FKF I(System.Object value)
        {
            return (FKF)value;
        }
    }
}
