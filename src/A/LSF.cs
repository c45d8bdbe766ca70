/*
 * Casts an object to TGF, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class LSF
    {
        internal static TGF I(System.Object value)
        {
            return (TGF)value;
        }
    }
}
