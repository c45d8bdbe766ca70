using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The alerts of one calendar event.
    /// </summary>
    public interface ICalendarReminderList : IEnumerable<ICalendarReminderItem>
    {
        int Count { get; }
        ICalendarReminderItem Add(long minutes);
        void Add(ICalendarReminderItem item);
        ICalendarReminderItem Find(int id);
    }
}
