/*
 * Returns the runtime type handle of CalendarRecord, obtained through typeof.
 */
using System;

namespace A
{
    internal sealed class GPF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(ZALRELIN.Device.IOS.Calendars.CalendarRecord).TypeHandle;
        }
    }
}
