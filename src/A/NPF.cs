/*
 * Casts an object to CalendarRecurrenceRecord, throwing InvalidCastException for incompatible
 * values.
 */
using System;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class NPF
    {
        internal static CalendarRecurrenceRecord I(System.Object value)
        {
            return (CalendarRecurrenceRecord)value;
        }
    }
}
