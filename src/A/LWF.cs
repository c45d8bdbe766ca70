/*
 * Casts an object to IZM, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class LWF
    {
        internal static IZM I(System.Object value)
        {
            return (IZM)value;
        }
    }
}
