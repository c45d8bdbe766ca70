/*
 * Casts an object to BMF, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class QSF
    {
        internal static BMF I(System.Object value)
        {
            return (BMF)value;
        }
    }
}
