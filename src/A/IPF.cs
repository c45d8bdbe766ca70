/*
 * Returns the runtime type handle of CalendarEventRecord, obtained through typeof.
 */
using System;

namespace A
{
    internal sealed class IPF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(ZALRELIN.Device.IOS.Calendars.CalendarEventRecord).TypeHandle;
        }
    }
}
