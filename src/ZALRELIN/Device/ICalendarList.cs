namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's calendars.
    /// </summary>
    public interface ICalendarList
    {
        int Count { get; }
        ICalendar Add();
        ICalendar Find(int id);
    }
}
