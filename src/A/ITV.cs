/*
 * Casts a value directly to CalendarEventRecord, throwing InvalidCastException on mismatch.
 */
using ZALRELIN.Device.IOS.Calendars;

namespace A
{
    internal sealed class ITV
    {
        internal static CalendarEventRecord I(object value)
        {
            return (CalendarEventRecord)value;
        }
    }
}
