/*
 * Casts a value directly to CalendarDisplayAlarmRecord, throwing InvalidCastException when the
 * type differs.
 */
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class MTV
    {
        internal static CalendarDisplayAlarmRecord I(object value)
        {
            return (CalendarDisplayAlarmRecord)value;
        }
    }
}
