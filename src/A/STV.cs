/*
 * Returns the runtime type handle of CalendarRecord, taken through typeof.
 */
using System;
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class STV
    {
        internal static RuntimeTypeHandle I()
        {
            return typeof(CalendarRecord).TypeHandle;
        }
    }
}
