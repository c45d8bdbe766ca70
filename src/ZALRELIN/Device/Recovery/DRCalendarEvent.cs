using System;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A calendar item (event or reminder) found by the database recovery scan of Calendar.sqlitedb.
    /// </summary>
    public class DRCalendarEvent
    {
        public int RowID { get; set; }
        public bool Deleted { get; set; }
        public int CalendarId { get; set; }
        public string CalendarName { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public bool AllDay { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime DueTime { get; set; }
        public int Priority { get; set; }

        /// <summary>
        /// Copies the item into an event record. A deleted row keeps no id (0).
        /// </summary>
        public void Fill(BaseCalendarEventRecord record)
        {
            record.Id = Deleted ? 0 : RowID;
            record.CalendarId = CalendarId;
            record.CalendarName = CalendarName;
            record.Title = Title;
            record.Description = Description;
            record.Notes = Description;
            record.Place = Location;
            record.AllDay = AllDay;
            record.StartTime = StartTime;
            record.EndTime = EndTime;
            record.Duration = EndTime - StartTime;
            record.IsRecovered = Deleted;
        }

        /// <summary>
        /// Copies the item into a reminder record; the reminder's list is the calendar's name.
        /// </summary>
        public void Fill(BaseIOSReminderRecord record)
        {
            record.id = Deleted ? 0 : RowID;
            record.title = Title;
            record.description = Description;
            record.list = CalendarName;
            record.location = Location;
            record.duetime = DueTime;
            record.addedtime = StartTime;
            record.modifiedtime = StartTime;
            record.priority = Priority;
            record.IsRecovered = Deleted;
        }
    }
}
