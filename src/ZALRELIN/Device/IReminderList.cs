using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's reminders.
    /// </summary>
    public interface IReminderList
    {
        int Count { get; }
        IReminder Add(string title, DateTime dueTime);
        IReminder Find(int id);
    }
}
