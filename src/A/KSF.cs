/*
 * Casts an object to string, throwing InvalidCastException for non-string values.
 */
using System;

namespace A
{
    internal sealed class KSF
    {
        internal static System.String I(System.Object value)
        {
            return (System.String)value;
        }
    }
}
