/*
 * Holds an event's reminders, creating each one through Add(minutes) and finding one by id with a
 * linear scan that returns the first match or null.
 */
namespace ZALRELIN.Device.IOS
{
    class CalendarReminderList : DataItemList<CalendarReminderItem, ICalendarReminderItem>, ICalendarReminderList
    {
        #region ICalendarReminderList 成员

    public  ICalendarReminderItem Add(long minutes)
        {
            CalendarReminderItem reminder = new CalendarReminderItem(minutes);
            base.Add(reminder);
            return reminder;
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the typed Find below.
        /// </summary>
        ICalendarReminderItem ICalendarReminderList.Find(int id)
        {
            return Find(id);
        }
        
        public new CalendarReminderItem Find(int id)
        {
            foreach (CalendarReminderItem item in this)
            {
                if (item.Id == id)
                    return item;
            }
            return null;
        }
        #endregion
        
    }
}
