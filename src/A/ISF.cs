/*
 * Casts an object to FGF, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class ISF
    {
        internal static FGF I(System.Object value)
        {
            return (FGF)value;
        }
    }
}
