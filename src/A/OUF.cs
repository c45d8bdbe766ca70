/*
 * Casts an object to XLF, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class OUF
    {
        internal static XLF I(System.Object value)
        {
            return (XLF)value;
        }
    }
}
