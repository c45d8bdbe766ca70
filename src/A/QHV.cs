/*
 * Returns an FOV array's length as nuint; a null array throws.
 */
using System;
using ZALRELIN.Device;

namespace A
{
    internal sealed class QHV
    {
        internal static nuint I(FOV[] items)
        {
            return (nuint)items.Length;
        }
    }
}
