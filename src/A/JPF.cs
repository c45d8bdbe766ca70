/*
 * Casts an object to CalendarEventRecord, throwing InvalidCastException for incompatible values.
 */
using System;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class JPF
    {
        internal static CalendarEventRecord I(System.Object value)
        {
            return (CalendarEventRecord)value;
        }
    }
}
