/*
 * Represents one calendar event backed by a BaseCalendarEventRecord. Each event owns its own
 * reminder and attendee lists and hands saving to a CalendarSaveTask queued on the owner. A new
 * event gets a random Id, while an event built from a record keeps the record's values. Assign
 * copies another ICalendarEvent's fields and reminders into this one.
 */
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;
using ZALRELIN.Device.IOS.Calendars;

namespace ZALRELIN.Device.IOS
{
    class CalendarEvent : BaseCalendarEvent<BaseCalendarEventRecord>, ICalendarEvent
    {
        private CalendarManager owner;
        /// <summary>
        /// Both constructors create empty lists. The parse task fills reminders from the database.
        /// </summary>
        private CalendarReminderList reminders;
        private CalendarAtteneesList attendees;

        public CalendarEvent(CalendarManager owner)
        {
            this.owner = owner;
            reminders = new CalendarReminderList();
            attendees = new CalendarAtteneesList();
            this.Record.Id = new System.Random(System.Guid.NewGuid().GetHashCode()).Next();
        }
        public CalendarEvent(CalendarManager owner, BaseCalendarEventRecord record)
            : base(record)
        {
            this.owner = owner;
            reminders = new CalendarReminderList();
            attendees = new CalendarAtteneesList();
        }

        /// <summary>
        /// Queues the save task through the owner's AddTaskDelayCommit and returns it so the caller
        /// can track it. GetSaveTask builds the same task without queuing it.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            AsyncTask task = GetSaveTask(completed, userState);

            owner.AddTaskDelayCommit(task);

            return task;
        }

        internal AsyncTask GetSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            return new CalendarSaveTask(this, completed, userState);
        }

        public void Assign(object src)
        {
            ICalendarEvent calendar = src as ICalendarEvent;
            if (calendar != null)
            {
                this.Id = calendar.Id;
                this.CalendarId = calendar.CalendarId;
                this.CalendarName = calendar.CalendarName;
                this.Title = calendar.Title;
                this.Place = calendar.Place;
                this.Description = calendar.Description;
                this.AllDay = calendar.AllDay;
                this.StartTime = calendar.StartTime;
                this.EndTime = calendar.EndTime;
                this.Repeat = calendar.Repeat;
                this.RepeatUntilTime = calendar.RepeatUntilTime == System.DateTime.MinValue ? System.DateTime.MinValue : calendar.RepeatUntilTime;
                this.AccountName = calendar.AccountName;
                this.AccountType = calendar.AccountType;
                this.Duration = calendar.Duration;
                // HasAlarm is derived from whether the source has any reminders rather than copied
                // from the source.
                this.HasAlarm = calendar.Reminders != null && calendar.Reminders.Count > 0;
                this.IsTransparency = calendar.IsTransparency;
                this.Notes = calendar.Notes;
                this.Status = calendar.Status;
                this.Visibility = calendar.Visibility;
                this.Interval = calendar.Interval;
                this.RepeatCount = calendar.RepeatCount;
                this.OriginID = calendar.OriginID;
                this.OriginDate = calendar.OriginDate;
                this.InviteStatus = calendar.InviteStatus;
                
                // Reminders are appended rather than replaced, so assigning onto an event that
                // already has reminders keeps the old ones.
                if (calendar.Reminders != null && calendar.Reminders.Count > 0)
                {
                    System.Collections.Generic.List<ICalendarReminderItem> r = new System.Collections.Generic.List<ICalendarReminderItem>(calendar.Reminders);
                    // Sorts a copy of the source reminders by Minutes in descending order, so
                    // reminders of 5, 30 and 10 are added as 1800, 600 and 300.
                    r.Sort((x, y) => y.Minutes.CompareTo(x.Minutes));
                    foreach (var item in r)
                    {
                        this.Reminders.Add(item.Minutes * 60);
                    }
                }
            }
        }

        public ICalendarReminderList Reminders
        {
            get { return reminders; }
        }

        public ICalendarAttendeeList Attendees
        {
            get { return attendees; }
        }
    }
}
