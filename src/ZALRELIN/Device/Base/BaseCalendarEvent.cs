using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A calendar event held in a BaseCalendarEventRecord. The properties read and write the record.
    /// </summary>
    public abstract class BaseCalendarEvent<T> : DataItem<T>
        where T : BaseCalendarEventRecord, new()
    {
        protected BaseCalendarEvent()
            : base(new T())
        {
        }

        protected BaseCalendarEvent(T record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public int CalendarId
        {
            get { return Record.CalendarId; }
            set { Record.CalendarId = value; }
        }

        public string CalendarName
        {
            get { return Record.CalendarName; }
            set { Record.CalendarName = value; }
        }

        public string Title
        {
            get { return Record.Title; }
            set { Record.Title = value; }
        }

        public string Place
        {
            get { return Record.Place; }
            set { Record.Place = value; }
        }

        public string Description
        {
            get { return Record.Description; }
            set { Record.Description = value; }
        }

        public string Notes
        {
            get { return Record.Notes; }
            set { Record.Notes = value; }
        }

        public bool AllDay
        {
            get { return Record.AllDay; }
            set { Record.AllDay = value; }
        }

        public DateTime StartTime
        {
            get { return Record.StartTime; }
            set { Record.StartTime = value; }
        }

        public DateTime EndTime
        {
            get { return Record.EndTime; }
            set { Record.EndTime = value; }
        }

        public TimeSpan Duration
        {
            get { return Record.Duration; }
            set { Record.Duration = value; }
        }

        public CalendarEventRepeatType Repeat
        {
            get { return Record.Repeat; }
            set { Record.Repeat = value; }
        }

        public DateTime RepeatUntilTime
        {
            get { return Record.RepeatUntilTime; }
            set { Record.RepeatUntilTime = value; }
        }

        public int RepeatCount
        {
            get { return Record.RepeatCount; }
            set { Record.RepeatCount = value; }
        }

        public int Interval
        {
            get { return Record.Interval; }
            set { Record.Interval = value; }
        }

        public string AccountName
        {
            get { return Record.AccountName; }
            set { Record.AccountName = value; }
        }

        public string AccountType
        {
            get { return Record.AccountType; }
            set { Record.AccountType = value; }
        }

        public bool HasAlarm
        {
            get { return Record.HasAlarm; }
            set { Record.HasAlarm = value; }
        }

        public CalendarEventTransparency IsTransparency
        {
            get { return Record.IsTransparency; }
            set { Record.IsTransparency = value; }
        }

        public CalendarEventStatus Status
        {
            get { return Record.Status; }
            set { Record.Status = value; }
        }

        public CalendarEventVisibility Visibility
        {
            get { return Record.Visibility; }
            set { Record.Visibility = value; }
        }

        public int OriginID
        {
            get { return Record.OriginID; }
            set { Record.OriginID = value; }
        }

        public DateTime OriginDate
        {
            get { return Record.OriginDate; }
            set { Record.OriginDate = value; }
        }

        public int InviteStatus
        {
            get { return Record.InviteStatus; }
            set { Record.InviteStatus = value; }
        }
    }
}
