/*
 * Returns the runtime type handle of CalendarRecurrenceRecord, taken through typeof.
 */
using System;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class JTV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(CalendarRecurrenceRecord).TypeHandle;
        }
    }
}
