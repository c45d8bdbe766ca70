namespace ZALRELIN.Device
{
    /// <summary>
    /// The device's calendar events.
    /// </summary>
    public interface ICalendarEventList
    {
        int Count { get; }
        ICalendarEvent Add();
        ICalendarEvent Find(int id);
    }
}
