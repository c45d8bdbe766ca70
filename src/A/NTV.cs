/*
 * Returns the runtime type handle of CalendarEventRecord, taken through typeof.
 */
using System;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class NTV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(CalendarEventRecord).TypeHandle;
        }
    }
}
