/*
 * Returns an SIV array's length as a native unsigned integer; a null array throws.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class IEV
    {
        internal static nuint I(SIV[] items)
        {
            return (nuint)items.Length;
        }
    }
}
