/*
 * Casts an object to EventHandler; incompatible non-null values throw InvalidCastException.
 */
using System;

namespace A
{
    internal sealed class AOF
    {
        internal static EventHandler I(System.Object value)
        {
            return (EventHandler)value;
        }
    }
}
