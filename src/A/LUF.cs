/*
 * Casts an object to KKF, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class LUF
    {
        internal static KKF I(System.Object value)
        {
            return (KKF)value;
        }
    }
}
