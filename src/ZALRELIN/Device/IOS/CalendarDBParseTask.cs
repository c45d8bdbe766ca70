/*
 * Rebuilds the manager's Calendars and Events lists from a local calendar database. Calendars are
 * loaded first and recorded by id in existCalendars, because an event is kept only if its
 * CalendarId appears there. Events of skipped calendars go into FiltedEvents instead, which the
 * recovery task later consults. Each kept event has its reminders attached before AcceptChanges is
 * called on it.
 */
using System.Collections.Generic;
using ZALRELIN.Configuration;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class CalendarDBParseTask : AsyncTask
    {
        private CalendarManager owner;
        private string dbPath;
        private string filterName;
        private Dictionary<int, Calendar> existCalendars = new Dictionary<int, Calendar>();
        private Dictionary<int, CalendarEvent> filtedEvents = new Dictionary<int, CalendarEvent>();

        private const string filter_external_id = "__HolidayCalendar__";
        private const string filter_accountType = "Subscribed Calendars";

        /// <summary>
        /// With the default empty filterName, the name test matches only calendars whose title is
        /// an empty string; null titles are excluded by a separate test.
        /// </summary>
        public CalendarDBParseTask(CalendarManager owner, string dbPath, string filterName = "")
        {
            this.owner = owner;
            this.dbPath = dbPath;
            this.filterName = filterName;
        }

        protected override bool OnWork(object workUserState)
        {
            return LoadCalendarDBInfo();
        }

        private bool LoadCalendarDBInfo()
        {
            // Clearing first makes a reload replace both lists rather than append to them.
            owner.Calendars.ListClear();
            owner.Events.ListClear();

            // The schema version passed here comes from the device's BackupInfo, while the other
            // tasks use BaseDevice.Info.
            using (ICalendarDB dbHelper = new CalendarDB(owner.Device.BackupInfo.ProductVersion,
                this.dbPath))
            {
                LoadCalendar(dbHelper);
                LoadEventList(dbHelper);
            }
            return true;
        }

        private bool LoadCalendar(ICalendarDB dbHelper)
        {
            foreach (BaseCalendarRecord r in dbHelper.GetCalendars())
            {
                // A calendar is skipped when its title equals filterName, its external_id is the
                // holiday marker, its title is null, or its account type is the subscribed one.
                // Every other calendar is added and indexed by id.
                if (!(
                    string.Equals(r.title, filterName) ||//名称
                    string.Equals(r.external_id, filter_external_id) ||//类型
                    r.title == null || string.Equals(r.accountType, filter_accountType))
                    )
                {
                    Calendar row = new Calendar(owner, r);
                    owner.Calendars.ListAdd(row);
                    row.AcceptChanges();
                    existCalendars[r.id] = row;
                }
            }
            return true;
        }

        private bool LoadEventList(ICalendarDB dbHelper)
        {
            foreach (BaseCalendarEventRecord r in dbHelper.GetEvents())
            {
                if (existCalendars.ContainsKey(r.CalendarId))
                {
                    CalendarEvent row = new CalendarEvent(owner, r);
                    owner.Events.Add(row);
                    LoadReminderList(dbHelper, row);
                    row.AcceptChanges();
                }
                else
                {
                    // A later record with the same Id overwrites an earlier one.
                    filtedEvents[r.Id] = new CalendarEvent(owner, r);
                }
            }
            return true;
        }

        private bool LoadReminderList(ICalendarDB dbHelper, CalendarEvent eventItem)
        {
            foreach (BaseReminderItemRecord r in dbHelper.GetEventReminders(eventItem.Id))
            {
                // The stored minutes value is negated, so a record with minutes -15 yields a
                // reminder of 15.
                CalendarReminderItem item = new CalendarReminderItem(0 - r.minutes);
                eventItem.Reminders.Add(item);
                item.AcceptChanges();
            }
            return true;
        }

        public Dictionary<int, CalendarEvent> FiltedEvents { get { return filtedEvents; } }
    }
}
