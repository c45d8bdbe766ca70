/*
 * Casts an object to QMF, throwing InvalidCastException for incompatible values.
 */
using System;
using ZALRELIN.Sync.Photos;

namespace A
{
    internal sealed class BUF
    {
        internal static QMF I(System.Object value)
        {
            return (QMF)value;
        }
    }
}
