using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Read access to a local copy of the device's Calendar database.
    /// </summary>
    public interface ICalendarDB : IDisposable
    {
        IEnumerable<BaseCalendarRecord> GetCalendars();
        IEnumerable<BaseCalendarEventRecord> GetEvents();
        IEnumerable<BaseReminderItemRecord> GetEventReminders(int eventId);
    }
}
