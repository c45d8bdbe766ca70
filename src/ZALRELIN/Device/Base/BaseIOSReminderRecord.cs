using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One reminder of the device's Reminders (or Calendar) database.
    /// </summary>
    public class BaseIOSReminderRecord : DataRecord
    {
        public int id;
        public string title;
        public string description;
        public string list;
        public DateTime addedtime;
        public DateTime modifiedtime;
        public DateTime duetime;
        public DateTime endrepeattime;
        public int priority;
        public string location;
        public string locationTitle;
        public int repeat;
        public int repeatInterval;
        public int repeatWeekOfMonth;
        public int repeatWeekDay;
        public int repeatDays;
        public bool flagged;
    }
}
