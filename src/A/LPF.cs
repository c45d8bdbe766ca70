/*
 * Casts an object to CalendarDisplayAlarmRecord, throwing InvalidCastException when the value is
 * incompatible.
 */
using System;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class LPF
    {
        internal static CalendarDisplayAlarmRecord I(System.Object value)
        {
            return (CalendarDisplayAlarmRecord)value;
        }
    }
}
