/*
 * Casts an object to PEF, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class ORF
    {
        internal static PEF I(System.Object value)
        {
            return (PEF)value;
        }
    }
}
