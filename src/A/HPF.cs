/*
 * Casts an object to CalendarRecord, throwing InvalidCastException for incompatible values.
 */
using System;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class HPF
    {
        internal static CalendarRecord I(System.Object value)
        {
            return (CalendarRecord)value;
        }
    }
}
