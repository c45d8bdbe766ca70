/*
 * Casts an object to QGF, throwing InvalidCastException for incompatible values.
 */
using System;

namespace A
{
    internal sealed class JSF
    {
        internal static QGF I(System.Object value)
        {
            return (QGF)value;
        }
    }
}
