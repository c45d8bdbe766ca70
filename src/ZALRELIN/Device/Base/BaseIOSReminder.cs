using System;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A reminder of the device's Reminders app held in a BaseIOSReminderRecord.
    /// </summary>
    public abstract class BaseIOSReminder : DataItem<BaseIOSReminderRecord>, IReminder
    {
        protected BaseIOSReminder()
            : base(new BaseIOSReminderRecord())
        {
        }

        protected BaseIOSReminder(BaseIOSReminderRecord record)
            : base(record)
        {
        }

        public int Id
        {
            get { return Record.id; }
            set { Record.id = value; }
        }

        public string Title
        {
            get { return Record.title; }
            set { Record.title = value; }
        }

        public string Description
        {
            get { return Record.description; }
            set { Record.description = value; }
        }

        public string List
        {
            get { return Record.list; }
            set { Record.list = value; }
        }

        public DateTime AddedTime
        {
            get { return Record.addedtime; }
            set { Record.addedtime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.modifiedtime; }
            set { Record.modifiedtime = value; }
        }

        public DateTime DueTime
        {
            get { return Record.duetime; }
            set { Record.duetime = value; }
        }

        public DateTime EndRepeatTime
        {
            get { return Record.endrepeattime; }
            set { Record.endrepeattime = value; }
        }

        public int Priority
        {
            get { return Record.priority; }
            set { Record.priority = value; }
        }

        public string Location
        {
            get { return Record.location; }
            set { Record.location = value; }
        }

        public string LocationTitle
        {
            get { return Record.locationTitle; }
            set { Record.locationTitle = value; }
        }

        public int Repeat
        {
            get { return Record.repeat; }
            set { Record.repeat = value; }
        }

        public int RepeatInterval
        {
            get { return Record.repeatInterval; }
            set { Record.repeatInterval = value; }
        }

        public int RepeatWeekOfMonth
        {
            get { return Record.repeatWeekOfMonth; }
            set { Record.repeatWeekOfMonth = value; }
        }

        public int RepeatWeekDay
        {
            get { return Record.repeatWeekDay; }
            set { Record.repeatWeekDay = value; }
        }

        public int RepeatDays
        {
            get { return Record.repeatDays; }
            set { Record.repeatDays = value; }
        }

        public bool IsFlagged
        {
            get { return Record.flagged; }
            set { Record.flagged = value; }
        }
    }
}
