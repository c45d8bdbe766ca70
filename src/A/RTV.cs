/*
 * Returns the runtime type handle of CalendarDisplayAlarmRecord, taken through typeof.
 */
using System;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class RTV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(CalendarDisplayAlarmRecord).TypeHandle;
        }
    }
}
