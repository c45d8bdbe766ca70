/*
 * Returns the runtime type handle of CalendarDisplayAlarmRecord, obtained through typeof.
 */
using System;

namespace A
{
    internal sealed class KPF
    {
        internal static System.RuntimeTypeHandle I()
        {
            return typeof(ZALRELIN.Device.IOS.Calendars.CalendarDisplayAlarmRecord).TypeHandle;
        }
    }
}
