using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Conversion between CalendarEventRepeatType and the recurrence of the device's calendar sync
    /// (RFC 5545 frequency names, "BYDAY" day names).
    /// </summary>
    public static class CalendarCommon
    {
        /// <summary>
        /// The days of a working-week repeat, Monday to Friday.
        /// </summary>
        public static readonly string[] WORKINGDAYS = new string[] { "MO", "TU", "WE", "TH", "FR" };

        /// <summary>
        /// The frequency string sent for a repeat type; empty for None (no recurrence is sent then).
        /// A working-week repeat is a weekly repeat on WORKINGDAYS.
        /// </summary>
        public static string GetCalendarEventRepeatString(CalendarEventRepeatType repeat)
        {
            switch (repeat)
            {
            case CalendarEventRepeatType.Daily:
                return "DAILY";
            case CalendarEventRepeatType.Weekday:
            case CalendarEventRepeatType.Weekly:
                return "WEEKLY";
            case CalendarEventRepeatType.Monthly:
                return "MONTHLY";
            case CalendarEventRepeatType.Yearly:
                return "YEARLY";
            default:
                return string.Empty;
            }
        }

        /// <summary>
        /// The repeat type of a device recurrence. A weekly recurrence on exactly the five working
        /// days is Weekday; an unknown frequency is None.
        /// </summary>
        public static CalendarEventRepeatType GetCalendarEventRepeatType(string frequency, int interval, string[] bydaydays, int[] bydayfreq)
        {
            switch ((frequency ?? string.Empty).ToUpperInvariant())
            {
            case "DAILY":
                return CalendarEventRepeatType.Daily;
            case "WEEKLY":
                return IsWorkingDays(bydaydays) ? CalendarEventRepeatType.Weekday : CalendarEventRepeatType.Weekly;
            case "MONTHLY":
                return CalendarEventRepeatType.Monthly;
            case "YEARLY":
                return CalendarEventRepeatType.Yearly;
            default:
                return CalendarEventRepeatType.None;
            }
        }

        static bool IsWorkingDays(string[] days)
        {
            if (days == null || days.Length != WORKINGDAYS.Length)
            {
                return false;
            }
            foreach (string day in WORKINGDAYS)
            {
                if (Array.IndexOf(days, day) < 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
