using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// One event of Calendar.sqlitedb ("CalendarItem" row with its recurrence). Times are local.
    /// </summary>
    public class BaseCalendarEventRecord : DataRecord
    {
        public int Id;
        public int CalendarId;
        public string CalendarName;
        public string Title;
        public string Place;
        public string Description;
        public string Notes;
        public bool AllDay;
        public DateTime StartTime;
        public DateTime EndTime;
        public TimeSpan Duration;
        public CalendarEventRepeatType Repeat;
        public DateTime RepeatUntilTime;
        public int RepeatCount;
        public int Interval = 1;
        public string AccountName;
        public string AccountType;
        public bool HasAlarm;
        public CalendarEventTransparency IsTransparency;
        public CalendarEventStatus Status;
        public CalendarEventVisibility Visibility;
        public int OriginID;
        public DateTime OriginDate;
        public int InviteStatus;
        public string SyncId;
    }
}
