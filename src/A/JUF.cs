/*
 * Casts an object to DKF, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class JUF
    {
        internal static DKF I(System.Object value)
        {
            return (DKF)value;
        }
    }
}
