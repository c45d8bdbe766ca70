/*
 * Returns the runtime type handle of CalendarRecurrenceRecord, obtained through typeof.
 */
using System;

namespace A
{
    internal sealed class MPF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(ZALRELIN.Device.IOS.Calendars.CalendarRecurrenceRecord).TypeHandle;
        }
    }
}
