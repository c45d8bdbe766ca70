/*
 * Casts an object to RLK, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class JRF
    {
        internal static RLK I(global::System.Object value)
        {
            return (RLK)value;
        }
    }
}
