/*
 * Casts a value directly to CalendarRecurrenceRecord, throwing InvalidCastException when the type
 * differs.
 */
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class ATV
    {
        internal static CalendarRecurrenceRecord I(object value)
        {
            return (CalendarRecurrenceRecord)value;
        }
    }
}
