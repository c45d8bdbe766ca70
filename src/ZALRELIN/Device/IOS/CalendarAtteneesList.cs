/*
 * Holds an event's attendees, creating each item through Add and looking items up by id with a
 * linear scan.
 */
using ZALRELIN.Device.Base;

namespace ZALRELIN.Device.IOS
{
    class CalendarAtteneesList : DataItemList<CalendarAttendeeItem, ICalendarAttendeeItem>, ICalendarAttendeeList
    {
        #region ICalendarReminderList 成员

        public ICalendarAttendeeItem Add(string name, string email)
        {
            CalendarAttendeeItem reminder = new CalendarAttendeeItem(name, email);
            base.Add(reminder);
            return reminder;
        }

        /// <summary>
        /// Explicit interface member that forwards to the typed Find, so callers using
        /// ICalendarAttendeeList also get the first match or null.
        /// </summary>
        ICalendarAttendeeItem ICalendarAttendeeList.Find(int id)
        {
            return Find(id);
        }

        public new CalendarAttendeeItem Find(int id)
        {
            foreach (CalendarAttendeeItem item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }
        #endregion
    }
}
