/*
 * Casts a value directly to EventHandler; a mismatched type throws InvalidCastException.
 */
using System;

namespace A
{
    internal sealed class QAV
    {
        internal static EventHandler I(object value)
        {
            return (EventHandler)value;
        }
    }
}
