/*
 * Returns an HMV array's length as a native unsigned integer; a null array throws.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class FKV
    {
        internal static nuint I(HMV[] items)
        {
            return (nuint)items.Length;
        }
    }
}
